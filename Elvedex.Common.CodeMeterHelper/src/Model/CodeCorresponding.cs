/*
 * Holds one user of a network license cluster as reported by a server scan, with the firm and
 * product codes and the mask and serial reduced to display strings.
 */
namespace Elvedex.Common.CodeMeterHelper.Model
{
    public class CodeCorresponding
    {
        public uint ID;
        public string Mode;
        public string ClientIP;
        
        public string Using; 
        public uint ProductItemRef;
        
        public string SerialKey; 

        public string UserDefinedText;
        public string Username;

        public CodeCorresponding(uint id, string mode, string clientIP, uint firmCode, uint productCode, uint productItemRef, ushort mask, uint serial, string userDefinedText, string username)
        {
            ID = id;
            Mode = mode;
            ClientIP = clientIP;
            // Joins firm and product codes as "firm:product", e.g. 10 and 20 give "10:20"; the
            // codes themselves are not kept.
            Using = string.Format("{0}:{1}", firmCode, productCode);
            ProductItemRef = productItemRef;
            SerialKey = string.Format("{0}-{1}", mask, serial);
            UserDefinedText = userDefinedText;
            Username = username;
        }
    }
}
