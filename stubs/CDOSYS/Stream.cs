// Stand-in for the COM class ADODB.Stream (ADO, Windows only): the bytes of a file held in memory,
// as CDOSYS.ReadMessage loads them for CDO.Message.
using System.IO;

namespace ADODB
{
    public class Stream : _Stream
    {
        internal MemoryStream Content;

        public string Charset { get; set; }

        public void Open(object Source, ConnectModeEnum Mode, StreamOpenOptionsEnum Options, string UserName, string Password)
        {
            Content = new MemoryStream();
        }

        public void LoadFromFile(string FileName)
        {
            Content = new MemoryStream();
            using (FileStream file = File.OpenRead(FileName))
            {
                file.CopyTo(Content);
            }
        }

        public void Flush()
        {
            Content.Flush();
        }

        public void Close()
        {
            Content.Dispose();
            Content = null;
        }
    }
}
