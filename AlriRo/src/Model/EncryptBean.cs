/*
 * Groups an algorithm name, a password and an encrypted-file path.
 */
namespace AlriRo.Model
{
    internal class EncryptBean
    {
        public string EncryptionAlgorithm { get; set; }

        public string Password{ get; set; }

        public string encryptFilePath { get; set; }
    }
  
}
