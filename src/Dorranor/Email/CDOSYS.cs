using System;
using System.IO;
using CDO;
using ADODB;
using System.Data;
using System.Collections.Generic;

namespace Dorranor.Email
{
    public class CDOSYS
    {
        private static DateTime CDOBadDate = new DateTime(1899, 12, 30);

        public static CDO.Message ReadMessage(string emailFilename)
        {
            CDO.Message message = new CDO.Message();
            ADODB.Stream aStream = new ADODB.Stream();
            aStream.Charset = "us-ascii";
            aStream.Open(Type.Missing,
                       ADODB.ConnectModeEnum.adModeUnknown,
                       ADODB.StreamOpenOptionsEnum.adOpenStreamUnspecified,
                       string.Empty,
                       string.Empty);
            try
            {
                 aStream.LoadFromFile(emailFilename);
                 aStream.Flush();

                 message.DataSource.OpenObject(aStream, "_Stream");
                 message.DataSource.Save();
            }
            finally
            {
                aStream.Close();
            }

            return message;
        }

        public static void ReadSimpleMailMessage(SimpleMailMessage simpleMessage, string filename, string attachmentsDirectory)
        {
            Message message = ReadMessage(filename);

            simpleMessage.XSender = "";
            simpleMessage.XReceiver = "";

            simpleMessage.Subject = message.Subject;
            simpleMessage.HTMLBody = message.HTMLBody;
            simpleMessage.TextBody = message.TextBody;

            simpleMessage.BCC = message.BCC;
            simpleMessage.CC = message.CC;
            simpleMessage.To = message.To;
            simpleMessage.From = message.From;
            simpleMessage.ReplyTo = message.ReplyTo;
            simpleMessage.ReturnPath = "";

            simpleMessage.ReceivedTime = message.ReceivedTime;
            simpleMessage.SentOn = message.SentOn;

            for (int i = 0; i < message.BodyPart.Fields.Count; i++)
            {
                Field field = message.BodyPart.Fields[i];

                if (field.Value != null)
                {
                    switch (field.Name)
                    {
                        // x-sender fails if sender has comment field '(Recipient List)'
                        case "urn:schemas:mailheader:x-sender":
                            simpleMessage.XSender = (string)field.Value;
                            if (simpleMessage.From == "")
                            {
                                simpleMessage.From = (string)field.Value;
                            }
                            break;

                        // x-receiver fails when blank to field. Value comes out as blank string
                        case "urn:schemas:mailheader:x-receiver":
                            simpleMessage.XReceiver = (string)field.Value;
                            if (simpleMessage.To == "")
                            {
                                simpleMessage.To = (string)field.Value;
                            }
                            break;
                        case "urn:schemas:mailheader:return-path":
                            if (simpleMessage.ReturnPath == "")
                            {
                                simpleMessage.ReturnPath = (string)field.Value;
                            }
                            break;
                    }
                }
            }

            if (simpleMessage.ReplyTo == "")
            {
                simpleMessage.ReplyTo = simpleMessage.From;
            }

            //
            // CDO has baddate issues. ReceivedTime and SendOn can be set to 30-12-1899
            //
            if (message.ReceivedTime == CDOBadDate)
            {
                if (message.SentOn == CDOBadDate)
                {
                    simpleMessage.ReceivedTime = File.GetCreationTime(filename);
                }
                else
                {
                    simpleMessage.ReceivedTime = message.SentOn.AddMinutes(1);
                }
            }

            if (message.SentOn == CDOBadDate)
            {
                simpleMessage.SentOn = simpleMessage.ReceivedTime.AddMinutes(-1);
            }

            simpleMessage.BCCAddress = Dorranor.Net.Smtp.ParseMimeEmailAddresses(simpleMessage.BCC);
            simpleMessage.CCAddress = Dorranor.Net.Smtp.ParseMimeEmailAddresses(simpleMessage.CC);
            simpleMessage.ToAddress = Dorranor.Net.Smtp.ParseMimeEmailAddresses(simpleMessage.To);
            simpleMessage.FromAddress = Dorranor.Net.Smtp.ParseMimeEmailAddresses(simpleMessage.From);
            simpleMessage.ReplyToAddress = Dorranor.Net.Smtp.ParseMimeEmailAddresses(simpleMessage.ReplyTo);
            simpleMessage.ReturnPaths = Dorranor.Net.Smtp.ParseMimeEmailAddresses(simpleMessage.ReturnPath);

            //
            // Attachments
            //
            List<string[]> attachmentList = new List<string[]>();
            if (attachmentsDirectory != null)
            {
                simpleMessage.AttachmentsTable = CDOSYS.SaveAttachments(filename, attachmentsDirectory).Tables[0];
                foreach (DataRow row in simpleMessage.AttachmentsTable.Rows)
                {
                    if (!row.IsNull("Path"))
                    {
                        string pathname = (string)row["Path"];
                        if (row.IsNull("Filename"))
                        {
                            File.Delete(pathname);

                        }
                        else
                        {
                            string attachFilename = (string)row["Filename"];
                            if (attachFilename != "")
                            {
                                string contentType = (string)row["ContentMediaType"];
                                attachmentList.Add(new string[] { pathname, attachFilename, contentType });
                            }
                        }
                    }
                }
            }
            simpleMessage.Attachments = attachmentList.ToArray();
        }

        public static DataSet SaveAttachments(string filename, string outputDirectory)
        {
            return CDOSYS.SaveAttachments(filename, outputDirectory, null);
        }

        public static DataSet SaveAttachments(string filename, string outputDirectory, string prefix)
        {
            if (prefix == null) prefix = "";

            DataTable table = Dorranor.Data.TextTable.ReadText(new string[] {
                "Path"+"\t"+"Size"+"\t"+"Depth"+"\t"+"Charset"+"\t"+"ContentClass"+"\t"+"ContentMediaType"+"\t"+"ContentTransferEncoding"+"\t"+"FileName"+"\t"+"BodyPartsCount",
                "String"+"\t"+"Int32"+"\t"+"Int32"+"\t"+"String"+"\t"+"String"+"\t"+""+"\t"+""+"\t"+    "String"+"\t"+""+"\t"+""+"\t"+""+"\t"+    "String"+"\t"+""+"\t"+""+"\t"+""+"\t"+""+"\t"+    "String"+"\t"+""+"\t"+    "Int32"
            });

            Message message = CDOSYS.ReadMessage(filename);

            ProcessBodyPart(message.BodyPart, 0, outputDirectory, table, prefix);

            DataSet dataset = new DataSet();
            dataset.Tables.Add(table);

            return dataset;
        }

 
        private static void ProcessBodyPart(CDO.IBodyPart bodyPart, int depth, string targetDirectory, DataTable table, string prefix)
        {
            string name = "untitled.dat";
            if (bodyPart.FileName != null && bodyPart.FileName.Trim().Length > 0)
            {
                name = bodyPart.FileName;
            }
            else
            {
                if (bodyPart.ContentMediaType == "text/plain")
                {
                    name = "_EmailBody.txt";
                }
                if (bodyPart.ContentMediaType == "text/html")
                {
                    name = "_EmailBody.htm";
                }
            }

            name = Dorranor.Io.Paths.LegalFileName(prefix + name);

            string targetFilename = null;
            long fileSize = 0;
            if (targetDirectory != null)
            {
                if (bodyPart.ContentMediaType == "multipart/appledouble")
                {
                    targetFilename = ProcessAppledouble(bodyPart, targetDirectory, prefix);
                }
                else if (bodyPart.BodyParts.Count == 0)
                {
                    string extension = "";
                    if (bodyPart.ContentMediaType == "application/applefile")
                    {
                        extension = ".applefile";
                    }
                    targetFilename = Dorranor.Io.Files.UniqueExistingName(Path.Combine(targetDirectory, name + extension));
                    bodyPart.SaveToFile(targetFilename);
                }

                if (targetFilename != null)
                {
                    fileSize = Dorranor.Io.Files.FileLength(targetFilename);
                }
            }

            name = bodyPart.FileName;
            String contentId = ContentId(bodyPart);
            if (contentId != null)
            {
                name = contentId;
            }


            string contentClass = bodyPart.ContentClass;
            string contentType = bodyPart.ContentMediaType;

            table.Rows.Add(new object[] { 
                targetFilename, 
                fileSize, 
                depth, 
                bodyPart.Charset, 
                contentClass, 
                contentType, 
                bodyPart.ContentTransferEncoding, 
                name, 
                bodyPart.BodyParts.Count 
               });

            foreach (object childObject in bodyPart.BodyParts)
            {
                ProcessBodyPart((IBodyPart)childObject, depth + 1, targetDirectory, table, prefix);
            }
        }

        private static string ContentId(IBodyPart bodyPart)
        {
            string name = "urn:schemas:mailheader:content-id";
            string cid = (string)bodyPart.Fields[name].Value;
            if (cid == null)
            {
                return null;
            }
            else
            {
                return "cid:" + cid.Trim(new char[] { '<', '>' });
            }
        }

        private static string ProcessAppledouble(CDO.IBodyPart bodyPart, string targetDirectory, string prefix)
        {
            if (bodyPart.BodyParts.Count != 2)
            {
                throw new ApplicationException("appledouble does not have 2 parts:\t" + bodyPart.BodyParts.Count.ToString());
            }

            CDO.IBodyPart appleFile = null;
            CDO.IBodyPart dataFile = null;
            foreach (CDO.IBodyPart part in bodyPart.BodyParts)
            {
                if (part.ContentMediaType == "application/applefile")
                {
                    appleFile = part;
                }
                else
                {
                    dataFile = part;
                }
            }
            if (appleFile == null || dataFile == null)
            {
                throw new ApplicationException("did not find both parts of appledouble.");
            }

            string appleFileName = dataFile.FileName;
            if (appleFileName == null || appleFileName.Length == 0)
            {
                throw new ApplicationException("No filename found in appledouble data.");
            }
            appleFileName = Dorranor.Io.Paths.LegalFileName(prefix + appleFileName);
            appleFileName = Dorranor.Io.Files.UniqueExistingName(Path.Combine(targetDirectory, appleFileName + ".bin"));

            using (TempDirectory temp = new TempDirectory())
            {
                string tempAppleFileName = Path.Combine(temp.Path, "applefile");
                appleFile.SaveToFile(tempAppleFileName);

                string tempDataFileName = Path.Combine(temp.Path, "data");
                dataFile.SaveToFile(tempDataFileName);

                CDOSYS.MakeMacBinary(tempAppleFileName, tempDataFileName, appleFileName);
            }

            return appleFileName;
        }

        private static void MakeMacBinary(string appleFilename, string dataFilename, string macBinaryFilename)
        {
            AppleDouble apple = new AppleDouble();
            apple.Load(appleFilename);
            if (apple.DataFork.Length != 0)
            {
                throw new ApplicationException("appleFile contains a data fork.");
            }
            apple.DataFork = File.ReadAllBytes(dataFilename);

            MacBinary macBinary = new MacBinary();
            macBinary.Save(macBinaryFilename, apple);
        }
    }
}
