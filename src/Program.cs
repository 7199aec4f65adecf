/*
 * Runs an endless polling loop. Each pass asks sp_sendpkt_ws for pending records, filters them by
 * service method or attachment names, and stores any attachment files as Base64 through
 * SP_AttachmentSend. Each surviving record is then handed to AsyncPassData.PassDataObj. Records
 * are processed in parallel, and a pass finishes only when every record's work has returned; then
 * the loop prints the elapsed time, forces a collection and sleeps 30 seconds. getData leaves
 * fields null for empty columns and sets the attachment names only as a pair, which attachFiles
 * relies on.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;
using System.IO;
using System.Web;
using System.Collections;
using System.Threading.Tasks;
using System.Linq;

namespace MelraBex
{
    class Program
    {
        static void Main(string[] args)
        {
            // No exit condition: passes run one at a time until the process is stopped, since the
            // delay follows the whole parallel pass.
            while (true)
            {
                DateTime mainStartTime = DateTime.Now;

                try
                {
                    // getData runs once per pass and is fully built before the parallel loop
                    // starts. Exceptions thrown by record bodies are gathered into one
                    // AggregateException and caught below, so the process keeps running, though
                    // records not yet started in that pass may be skipped.
                    Parallel.ForEach(getData(),
                        data =>
                        {
                            // A record goes on if its method is listed here, or if it has both
                            // attachment name fields. getData leaves serviceMethod null for an
                            // empty column, and a null method matches none of the names.
                            if (data.serviceMethod?.ToLower() == "gallaropaymentservice" || data.serviceMethod?.ToLower() == "cisfactory"
                                || data.serviceMethod?.ToLower() == "newboilerregistrationpayment" || data.serviceMethod == "LCISMWRegistrationAttachment" || data.serviceMethod == "LCISMWRegistrationPayment" || data.serviceMethod?.ToLower() == "gallaroservice"
                            || data.serviceMethod == "LCISMWRegistration" || data.serviceMethod == "LCContractRegistration" || data.serviceMethod == "LCContractRegistrationPayment" || data.serviceMethod == "UpdatePaymentStatusWebService"
                            || data.serviceMethod == "SignedCertificateWebService" || data.serviceMethod?.ToLower() == "landlrpayment" || (!string.IsNullOrEmpty(data.attachedFileNames) && (!string.IsNullOrEmpty(data.wsFileName))))
                            {
                                // These three names skip attachFiles and are compared with exact
                                // case, while the filter above accepts landlrpayment in any case.
                                // A record named LandLRPayment therefore passes the filter but
                                // still runs attachFiles, which returns true when there are no
                                // attachment names. For other records, a false from attachFiles
                                // means the record is not handed on in this pass.
                                if (data.serviceMethod == "landlrpayment" || data.serviceMethod == "UpdatePaymentStatusWebService" || data.serviceMethod == "SignedCertificateWebService" || attachFiles(data))
                                {
                                    AsyncPassData apd = new AsyncPassData();
                                    // Wait blocks this parallel worker until the hand-off
                                    // completes, so the elapsed time printed below includes it.
                                    apd.PassDataObj(data).Wait();
                                }
                            }
                            else
                            {
                                Console.ForegroundColor = ConsoleColor.Red;
                                // Reached for a record whose method is not listed and that lacks
                                // one of the two attachment name fields.
                                Console.WriteLine("Data cannot be posted for caf ID " + data.cafid + " because there are no attachments");
                                Console.ResetColor();
                            }
                        });
                }
                catch (Exception ex)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(ex.Message);
                    Console.ResetColor();
                }
                Console.ForegroundColor = ConsoleColor.Yellow;
                TimeSpan mainDiff = DateTime.Now - mainStartTime;
                Console.WriteLine("Total execution time = {0} seconds\n", mainDiff.TotalSeconds);
                Console.ResetColor();
                GC.Collect();
                Task.Delay(30000).Wait(); // waits for 30 seconds then starts again
            }
        }


        /// <summary>
        /// Get the records on which data has to be pushed
        /// </summary>
        /// <returns></returns>
        public static List<PushDataClass> getData()
        {
            // Returns an empty list when the procedure gives no rows or fails before the first
            // Read. When a row fails midway, rows added before the exception are kept, so the list
            // is partial.
            String connectionString = ConfigurationManager.AppSettings["connectionString"];
            List<PushDataClass> resultData = new List<PushDataClass>();
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    // sp_sendpkt_ws takes no parameters and must return every column read below; a
                    // missing column throws IndexOutOfRangeException, which the catch below logs.
                    using (MySqlCommand sqlCmd = new MySqlCommand("sp_sendpkt_ws", conn))
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        MySqlDataReader readerResult = sqlCmd.ExecuteReader();
                        if (readerResult.HasRows)
                        {
                            Console.WriteLine("Data Present");
                            while (readerResult.Read())
                            {
                                PushDataClass pbd = new PushDataClass();
                                // A NULL column reads as DBNull, whose ToString is empty, so the
                                // field keeps its default; every field below follows this pattern.
                                // slno must be numeric text, or Int32.Parse throws FormatException
                                // and ends the read.
                                if (!string.IsNullOrEmpty(readerResult["slno"].ToString()))
                                {
                                    pbd.id = Int32.Parse(readerResult["slno"].ToString());
                                }
                                if (!string.IsNullOrEmpty(readerResult["cafid"].ToString()))
                                {
                                    pbd.cafid = readerResult["cafid"].ToString();
                                }
                                if (!string.IsNullOrEmpty(readerResult["spname"].ToString()))
                                {
                                    pbd.spname = readerResult["spname"].ToString();
                                }
                                if (!string.IsNullOrEmpty(readerResult["siteurl"].ToString()))
                                {
                                    pbd.siteurl = readerResult["siteurl"].ToString();
                                }
                                if (!string.IsNullOrEmpty(readerResult["transid"].ToString()))
                                {
                                    pbd.transid = readerResult["transid"].ToString();
                                }
                                // The two attachment columns are kept only together: if either is
                                // empty, both stay null, which lets attachFiles split wsFileName
                                // without a null check.
                                if ((!string.IsNullOrEmpty(readerResult["wsfilename"].ToString())) && (!string.IsNullOrEmpty(readerResult["attachedfilename"].ToString())))
                                {
                                    pbd.wsFileName = readerResult["wsfilename"].ToString();
                                    pbd.attachedFileNames = readerResult["attachedfilename"].ToString();
                                }
                                if (!string.IsNullOrEmpty(readerResult["servicemethod"].ToString()))
                                {
                                    pbd.serviceMethod = readerResult["servicemethod"].ToString();
                                }
                                if (!string.IsNullOrEmpty(readerResult["headers"].ToString()))
                                {
                                    pbd.headers = readerResult["headers"].ToString();
                                }
                                if (!string.IsNullOrEmpty(readerResult["recid"].ToString()))
                                {
                                    pbd.recid = readerResult["recid"].ToString();
                                }
                                if (!string.IsNullOrEmpty(readerResult["filePath"].ToString()))
                                {
                                    pbd.filePath = readerResult["filePath"].ToString();
                                }
                                resultData.Add(pbd);
                            }
                        }
                        else
                        {
                            Console.ForegroundColor = ConsoleColor.Yellow;
                            Console.WriteLine("No new Data in the DB");
                            Console.ResetColor();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Data retrieval Error:" + ex.Message);
                    Console.ResetColor();
                }
                finally
                {
                    conn.Close();
                }
                return resultData;
            }
        }


        /// <summary>
        /// This method attaches the file saved in the folder of CAFID in DB
        /// </summary>
        public static bool attachFiles(PushDataClass data)
        {
            data.attachedFiles = new ArrayList();
            try
            {
                // Records with no attachment names succeed at once; this is the path for records
                // that passed Main's method-name filter without files.
                if (string.IsNullOrEmpty(data.attachedFileNames))
                {
                    Console.ForegroundColor = ConsoleColor.Magenta;
                    Console.WriteLine("Processing data without attachments.");
                    Console.ResetColor();
                    return true;
                }
                // Names are separated by ~ and paired by position: attachedFileNames[i] is the
                // file on disk and wsFileName[i] the name stored with it. Example: a.pdf~b.jpg
                // with Form~Photo gives two pairs, while a.pdf~b.jpg with Form fails the count
                // check below.
                string[] attachedFileNames = data.attachedFileNames.Split('~');
                string[] wsFileName = data.wsFileName.Split('~');
                String connectionString = ConfigurationManager.AppSettings["connectionString"];
                String filePath = ConfigurationManager.AppSettings["filePath"];
                string res = string.Empty;
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine(" \n Total Attachments for Caf Id : " + data.cafid + " is " + attachedFileNames.Length);
                Console.ResetColor();
                // A count mismatch returns false before any file is read or saved.
                if (attachedFileNames.Length != wsFileName.Length)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Actual file attachments do not match to Number of file names of caf ID: " + data.cafid);
                    Console.ResetColor();
                    return false;
                }
                int totalAttachedFile = attachedFileNames.Length;
                // Files are saved one by one. A failure partway returns false but leaves the rows
                // already written by SP_AttachmentSend for earlier files.
                for (int i = 0; i < totalAttachedFile; i++)
                {
                    string contentType = string.Empty;
                    string Extension = string.Empty;
                    var path = string.Empty;
                    #region finding mimetype
                    if (data.serviceMethod == "BoilerCallLetter")
                    {
                        string boilerCallLetterFolder = ConfigurationManager.AppSettings["filepathboilercallletter"].ToString();
                        // The configured folder must end with a separator, because transid is
                        // appended to it directly.
                        path = boilerCallLetterFolder + data.transid + "\\" + data.recid + "\\axp_gridattach_2\\" + attachedFileNames[i];
                    }
                    else if (data.serviceMethod == "GenericNonCafAttachment")
                    {
                        // Here the record's own filePath column is the folder, and a separator is
                        // inserted before the name.
                        path = data.filePath + "\\" + attachedFileNames[i];
                    }
                    else
                    {
                        // Example: a root of files\ with CAF id C12 and name a.pdf gives
                        // files\C12\a.pdf; the root must end with a separator.
                        path = filePath + data.cafid + "\\" + attachedFileNames[i];
                    }
                    Extension = Path.GetExtension(path);
                    // Matching uses Contains on the lowercased extension, so .PDF and .Jpeg both
                    // match. An extension matching none of these leaves contentType empty, and
                    // that empty type is still saved.
                    if (Extension.ToLower().Contains("pdf"))
                    {
                        contentType = "application/pdf";
                    }
                    else if ((Extension.ToLower().Contains("jpeg")) || (Extension.ToLower().Contains("jpg")))
                    {
                        contentType = "image/jpeg";
                    }
                    else if (Extension.ToLower().Contains("png"))
                    {
                        contentType = "image/png";
                    }
                    else if (Extension.ToLower().Contains("pdf"))
                    {
                        contentType = "application/pdf";
                    }
                    else if (Extension.ToLower().Contains("pdf"))
                    {
                        contentType = "application/pdf";
                    }

                    #endregion
                    // FileInfo.Length throws FileNotFoundException for a missing file, and the
                    // outer catch turns that into false.
                    long FileSize = new FileInfo(path).Length;
                    string str;
                    using (BinaryReader reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read)))
                    {
                        // The whole file is read into memory and Base64-encoded, so the stored
                        // text is about four thirds of FileSize: 3000 bytes become 4000
                        // characters.
                        str = Convert.ToBase64String(reader.ReadBytes((int)FileSize));
                    }
                    // A new connection is opened for each file, and the saves share no
                    // transaction.
                    using (MySqlConnection conn = new MySqlConnection(connectionString))
                    {
                        try
                        {
                            conn.Open();
                            using (MySqlCommand sqlCmd = new MySqlCommand("SP_AttachmentSend", conn))
                            {
                                sqlCmd.CommandType = CommandType.StoredProcedure;
                                sqlCmd.Parameters.Add(new MySqlParameter("@caf_id", data.cafid));
                                sqlCmd.Parameters.Add(new MySqlParameter("@transid", data.transid));
                                sqlCmd.Parameters.Add(new MySqlParameter("@file_value", str));
                                sqlCmd.Parameters.Add(new MySqlParameter("@file_name", wsFileName[i]));
                                sqlCmd.Parameters.Add(new MySqlParameter("@file_type", contentType));
                                sqlCmd.Parameters.Add(new MySqlParameter("@file_size", FileSize));
                                sqlCmd.Parameters.Add(new MySqlParameter("@attached_filename", attachedFileNames[i]));
                                var noOfRowsAffected = sqlCmd.ExecuteNonQuery();
                                // Any affected-row count other than 1 is only logged; the loop
                                // goes on, and the method can still return true.
                                if (noOfRowsAffected == 1)
                                {
                                    Console.ForegroundColor = ConsoleColor.DarkCyan;
                                    Console.WriteLine("Saved attachment " + attachedFileNames[i] + " with name as " + wsFileName[i] + " of CAF ID " + data.cafid);
                                    Console.ResetColor();
                                }
                                else
                                {
                                    Console.ForegroundColor = ConsoleColor.Red;
                                    Console.WriteLine("Attachment " + attachedFileNames[i] + " with name as " + wsFileName[i] + "did not get saved of CAF ID " + data.cafid);
                                    Console.ResetColor();
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.ForegroundColor = ConsoleColor.Red;
                            res = e.Message;
                            Console.WriteLine("\n Attachment of CAF Id" + data.cafid + " fail error due to " + res);
                            Console.ResetColor();
                            // A database error returns false at once, and the remaining files are
                            // skipped.
                            return false;
                        }
                        finally
                        {
                            conn.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Attachment fail error due to " + e.Message);
                Console.ResetColor();
                return false;
            }
            return true;
        }
    }
}
