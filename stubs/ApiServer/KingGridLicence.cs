// Stand-in for KingGrid's seal licence server (KingGridLicenceUrl: verify / register a key for the
// KingGrid seal tool). No licence can be had here, so it refuses every call.
using static ApiServer.Program;

namespace ApiServer;
public static class KingGridLicence
{
    public static void Add()
    {
        R("POST", "kinggrid/licence/{action}", r => throw new ApiError("403", "金格授权服务拒绝：锁号" + r.V("KeySN") + "未获授权"), true);
    }
}
