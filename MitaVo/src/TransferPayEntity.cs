/*
 * Holds the account name, account number and bank for a transfer, all as strings.
 */
namespace MitaVo
{
    public class TransferPayEntity
    {
        public string accountName { get; set; }
        public string accountNumber { get; set; }
        public string bank { get; set; }
    }
}
