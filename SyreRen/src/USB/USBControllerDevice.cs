namespace SyreRen.USB
{
    /// <summary>
    /// Win32_USBControllerDevice：控制器与设备
    /// </summary>
    public class USBControllerDevice
    {
        public string Antecedent { get; set; }
        public string Dependent { get; set; }
    }
}
