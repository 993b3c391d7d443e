// Stand-in for ADO's Fields and Field (Windows only) as CDO gives them for a body part:
// one field per mail header, named "urn:schemas:mailheader:" + the header's name in lower case.
using System.Collections.Generic;
using MimeKit;

namespace ADODB
{
    public class HeaderFields : Fields
    {
        private List<Header> headers;

        public HeaderFields(List<Header> headers)
        {
            this.headers = headers;
        }

        public int Count
        {
            get { return headers.Count; }
        }

        public Field this[object Index]
        {
            get
            {
                Header header = Index is int ? headers[(int)Index] : headers.Find(h => FieldName(h) == (string)Index);
                return new HeaderField(header == null ? (string)Index : FieldName(header), header == null ? null : header.Value);
            }
        }

        private static string FieldName(Header header)
        {
            return "urn:schemas:mailheader:" + header.Field.ToLowerInvariant();
        }
    }

    public class HeaderField : Field
    {
        public HeaderField(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; set; }
    }
}
