/*
 * Runs one stored procedure for one pushed record, takes the single value it returns as a payload
 * string, and posts that payload to a remote endpoint. The PushDataClass constructor copies the
 * record's procedure name, URL, method name and identifiers into private fields. Each public
 * method then opens a MySQL connection, binds its own parameter set, stores the scalar in the
 * result field and hands it to RestDataURL or SoapPostDataURL on a thread-pool task. Database
 * errors and empty outcomes come back as message strings, so a caller gets text either way and
 * must read it to tell success from error.
 */
using System;
using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;
using System.Net;
using System.IO;
using System.Web;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelraBex
{
    public class AsyncPostData
    {
        /// <summary>
        /// Raw value from the last ExecuteScalar. DBNull means the procedure returned a row whose
        /// first column was NULL. A plain null, meaning no row at all, passes that check and
        /// becomes a null result.
        /// </summary>
        private Object tempRes;
        private string URL { get; set; }
        private string cafNo { get; set; }
        private string transId { get; set; }
        private string data { get; set; }
        private string spName { get; set; }
        /// <summary>
        /// Payload produced by the stored procedure and posted by the second half of each public
        /// method; a null or empty value means nothing is sent.
        /// </summary>
        private string result { get; set; }
        private string serviceMethodName { get; set; }
        private string headers { get; set; }
        private ArrayList uploadfiles { get; set; }
        private string recid { get; set; }
        /// <summary>
        /// Leaves every field null, so the public methods have no procedure name or URL to use; the
        /// PushDataClass overload is the one that fills them.
        /// </summary>
        public AsyncPostData() { }

        /// <summary>
        /// uploadfiles takes attachedFiles, which attachFiles resets to a new list for every record.
        /// </summary>
        public AsyncPostData(PushDataClass pdc)
        {
            cafNo = pdc.cafid;
            spName = pdc.spname;
            URL = pdc.siteurl;
            serviceMethodName = pdc.serviceMethod;
            transId = pdc.transid;
            headers = pdc.headers;
            uploadfiles = pdc.attachedFiles;
            recid = pdc.recid;
        }


        /// <summary>
        /// This method gets the data from the SP and sends to URL
        /// </summary>
        public async Task<string> GetDataFromSP()
        {
            // Each public method reads this same appSettings key.
            String connectionString = ConfigurationManager.AppSettings["connectionString"];
            string res = string.Empty;
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (MySqlCommand sqlCmd = new MySqlCommand(spName, conn))
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        // The procedure receives only the CAF number; the first column of its
                        // first row becomes the payload.
                        sqlCmd.Parameters.Add(new MySqlParameter("cafno", cafNo));
                        tempRes = sqlCmd.ExecuteScalar();
                        // A NULL first column stops here with a message, and nothing is posted. If
                        // the procedure returns no row, ExecuteScalar gives null instead. The cast
                        // below then yields a null result, and the method ends with the
                        // no-response message.
                        if (tempRes == DBNull.Value)
                        {
                            return res = "There is no data returned by the Stored Procedure";
                        }
                        else
                        {
                            // The cast throws InvalidCastException when the column is not text,
                            // for example a number, and the catch below turns that into the error
                            // message.
                            result = (string)tempRes;
                        }
                    }
                }
                catch (Exception ee)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    res = ee.Message;
                    Console.WriteLine("Error retured when trying to retrieve data using SP: " + res);
                    Console.ResetColor();
                    // Returning here skips the posting step entirely; the leading space and arrow
                    // are part of the text callers receive.
                    return " Data did not get posted to url due to error=>" + res;
                }
                finally
                {
                    // The connection is released before any network call starts, so a slow
                    // endpoint does not hold a database connection.
                    conn.Close();
                }
            }
            // Posting runs on a thread-pool task that blocks on the inner async methods with
            // .Result, while awaiting the outer task keeps the caller's thread free. The lambda
            // captures res, so its assignment inside is what the check below reads.
            await Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(result))
                {
                    // Only these method names go over REST. The first two are compared ignoring
                    // case, the rest with exact case. A null name matches none of them.
                    if (((serviceMethodName?.ToLower() == "edistrict")) || (serviceMethodName?.ToLower() == "cisfactory") || (serviceMethodName == "LCContractRegistrationAttachment") || (serviceMethodName == "LCISMWRegistrationAttachment") || (serviceMethodName == "LCISMWRegistrationPayment") || (serviceMethodName == "LCContractRegistrationPayment") || (serviceMethodName == "NewBoilerRegistrationPayment"))
                    {
                        // When the request fails, RestDataURL returns the exception message, so
                        // that text is what this method returns.
                        res = RestDataURL(result, URL).Result;
                        return;
                    }
                }

                // Reached only for names outside the REST list; an empty method name leaves res
                // empty.
                if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(serviceMethodName))
                {
                    res = SoapPostDataURL(result, serviceMethodName, cafNo, transId, headers).Result;
                }
            });
            // Example: a SOAP call that throws leaves res empty, so the caller sees the fixed
            // no-response text rather than an error.
            if (!string.IsNullOrEmpty(res))
            {
                return res;
            }
            return "The Post data did not return response";
        }


        /// <summary>
        /// Sends DATA as a JSON POST to siteUrl and returns the body text. Any exception, including
        /// the WebException raised for a non-success status such as 500, is caught and its message
        /// returned in place of a body, so callers cannot tell the two apart by type.
        /// </summary>
        private async Task<string> RestDataURL(string DATA, string siteUrl)
        {
            string response = string.Empty;
            await Task.Run(() => {
                try
                {
                    var myReq = (HttpWebRequest)WebRequest.Create(siteUrl);
                    myReq.Method = "POST";
                    myReq.ContentType = "application/json";
                    // UTF-8 without a byte order mark, so the length is that of the encoded bytes.
                    var utf8 = new System.Text.UTF8Encoding(false);
                    // Worked example: {"a":"é"} has 9 characters but 10 UTF-8 bytes, since é takes
                    // two, and ContentLength must be 10 to match what the writer emits.
                    myReq.ContentLength = utf8.GetByteCount(DATA);
                    // A stalled endpoint holds this call indefinitely.
                    myReq.Timeout = Timeout.Infinite;
                    myReq.KeepAlive = true;

                    // Disposing the writer flushes and closes the request stream, which has to
                    // happen before GetResponse completes the request.
                    using (var stream = myReq.GetRequestStream())
                    using (var sw = new StreamWriter(stream, utf8))
                    {
                        sw.Write(DATA);
                    }
                    myReq.Timeout = Timeout.Infinite;
                    myReq.KeepAlive = true;
                    myReq.ServicePoint.Expect100Continue = false;
                    myReq.ProtocolVersion = HttpVersion.Version11;
                    // GetResponse waits for the server's reply; the response and its stream are
                    // both disposed once the body has been read.
                    using (var webResponse = myReq.GetResponse())
                    using (var webStream = webResponse.GetResponseStream())
                    {
                        if (webStream != null)
                            using (var responseReader = new StreamReader(webStream))
                            {
                                // ReadToEnd loads the whole body into one string, decoded as UTF-8
                                // unless a byte order mark says otherwise.
                                response = responseReader.ReadToEnd();
                            }
                        else
                        {
                            response = "No response from the service";
                        }
                    }
                }
                catch (Exception ee)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    response = ee.Message;
                    Console.ResetColor();
                }
            });
            return response;
        }

        #region Soap Method
        /// <summary>
        /// The local result shadows the field of the same name, so this method never changes the
        /// stored payload. The object from SoapHelper.GetObject gets its four inputs set before
        /// Execute, and Execute's return value becomes the result.
        /// </summary>
        private async Task<string> SoapPostDataURL(string DATA, string methodName, string cafNo, string transId, string headers)
        {
            string result = string.Empty;
            try
            {
                await Task.Run(() =>
                {
                    var obj = SoapHelper.GetObject(methodName);
                    obj.cafNo = cafNo;
                    obj.transId = transId;
                    obj.inputString = DATA;
                    obj.headers = headers;
                    result = obj.Execute();
                });
            }
            catch (Exception e)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(e.Message);
                Console.ResetColor();
            }
            return result;
        }


        #endregion


        /// <summary>
        /// This method gets the data from the SP and sends to URL
        /// </summary>
        public async Task<string> GetDataFromBoilerSP()
        {
            // Same flow as GetDataFromSP, but binds the transaction id, CAF id and record id, and
            // posts every non-empty payload over REST whatever the method name.
            String connectionString = ConfigurationManager.AppSettings["connectionString"];
            string res = string.Empty;
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (MySqlCommand sqlCmd = new MySqlCommand(spName, conn))
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.Add(new MySqlParameter("ptransid", transId));
                        sqlCmd.Parameters.Add(new MySqlParameter("pcafid", cafNo));
                        sqlCmd.Parameters.Add(new MySqlParameter("precordid", recid));
                        // An output parameter is bound as well, but the payload is still taken
                        // from ExecuteScalar's first column, not from this parameter's Value.
                        sqlCmd.Parameters.Add(new MySqlParameter("@jsondata_list", MySqlDbType.LongText));
                        sqlCmd.Parameters["@jsondata_list"].Direction = ParameterDirection.Output;
                        tempRes = sqlCmd.ExecuteScalar();
                        if (tempRes == DBNull.Value)
                        {
                            return res = "There is no data returned by the Stored Procedure";
                        }
                        else
                        {
                            result = (string)tempRes;
                        }
                    }
                }
                catch (Exception ee)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    res = ee.Message;
                    Console.WriteLine("Error retured when trying to retrieve data using SP: " + res);
                    Console.ResetColor();
                    return " Data did not get posted to url due to error=>" + res;
                }
                finally
                {
                    conn.Close();
                }
            }
            await Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(result))
                {
                    // A non-empty payload goes to RestDataURL and returns here; a null or empty
                    // payload leaves res empty, giving the no-response text.
                    res = RestDataURL(result, URL).Result;
                    return;
                }

                if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(serviceMethodName))
                {
                    res = SoapPostDataURL(result, serviceMethodName, cafNo, transId, headers).Result;
                }
            });
            if (!string.IsNullOrEmpty(res))
            {
                return res;
            }
            return "The Post data did not return response";
        }

        /// <summary>
        /// This method gets the call letter data from the SP and sends to URL
        /// </summary>
        public async Task<string> GetDataFromCallLetterSP()
        {
            // Binds only the record id and an output parameter; payload handling and posting match
            // GetDataFromBoilerSP.
            String connectionString = ConfigurationManager.AppSettings["connectionString"];
            string res = string.Empty;
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (MySqlCommand sqlCmd = new MySqlCommand(spName, conn))
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.Add(new MySqlParameter("precid", recid));
                        sqlCmd.Parameters.Add(new MySqlParameter("@jsondata_list", MySqlDbType.LongText));
                        sqlCmd.Parameters["@jsondata_list"].Direction = ParameterDirection.Output;
                        tempRes = sqlCmd.ExecuteScalar();
                        if (tempRes == DBNull.Value)
                        {
                            return res = "There is no data returned by the Stored Procedure";
                        }
                        else
                        {
                            result = (string)tempRes;
                        }
                    }
                }
                catch (Exception ee)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    res = ee.Message;
                    Console.WriteLine("Error retured when trying to retrieve data using SP: " + res);
                    Console.ResetColor();
                    return " Data did not get posted to url due to error=>" + res;
                }
                finally
                {
                    conn.Close();
                }
            }
            await Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(result))
                {
                    res = RestDataURL(result, URL).Result;
                    return;
                }

                if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(serviceMethodName))
                {
                    res = SoapPostDataURL(result, serviceMethodName, cafNo, transId, headers).Result;
                }
            });
            if (!string.IsNullOrEmpty(res))
            {
                return res;
            }
            return "The Post data did not return response";
        }

        /// <summary>
        /// This method gets the data from the CLARA SP and sends to URL
        /// </summary>
        public async Task<string> GetDataFromCLARASP()
        {
            // Binds the transaction id and record id; otherwise identical to GetDataFromBoilerSP,
            // so a non-empty payload goes over REST.
            String connectionString = ConfigurationManager.AppSettings["connectionString"];
            string res = string.Empty;
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (MySqlCommand sqlCmd = new MySqlCommand(spName, conn))
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.Add(new MySqlParameter("ptransid", transId));
                        sqlCmd.Parameters.Add(new MySqlParameter("precid", recid));
                        sqlCmd.Parameters.Add(new MySqlParameter("@jsondata_list", MySqlDbType.LongText));
                        sqlCmd.Parameters["@jsondata_list"].Direction = ParameterDirection.Output;
                        tempRes = sqlCmd.ExecuteScalar();
                        if (tempRes == DBNull.Value)
                        {
                            return res = "There is no data returned by the Stored Procedure";
                        }
                        else
                        {
                            result = (string)tempRes;
                        }
                    }
                }
                catch (Exception ee)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    res = ee.Message;
                    Console.WriteLine("Error retured when trying to retrieve data using SP: " + res);
                    Console.ResetColor();
                    return " Data did not get posted to url due to error=>" + res;
                }
                finally
                {
                    conn.Close();
                }
            }
            await Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(result))
                {
                    res = RestDataURL(result, URL).Result;
                    return;
                }

                if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(serviceMethodName))
                {
                    res = SoapPostDataURL(result, serviceMethodName, cafNo, transId, headers).Result;
                }
            });
            if (!string.IsNullOrEmpty(res))
            {
                return res;
            }
            return "The Post data did not return response";
        }



        /// <summary>
        /// This method gets the data from the SP and sends to URL
        /// </summary>
        public async Task<string> GenericNonCafAttachment()
        {
            // Binds the transaction id and CAF number with no output parameter, then posts a
            // non-empty payload over REST like the boiler method.
            String connectionString = ConfigurationManager.AppSettings["connectionString"];
            string res = string.Empty;
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (MySqlCommand sqlCmd = new MySqlCommand(spName, conn))
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.Add(new MySqlParameter("ptransid", transId));
                        sqlCmd.Parameters.Add(new MySqlParameter("cafno", cafNo));
                        tempRes = sqlCmd.ExecuteScalar();
                        if (tempRes == DBNull.Value)
                        {
                            return res = "There is no data returned by the Stored Procedure";
                        }
                        else
                        {
                            result = (string)tempRes;
                        }
                    }

                }
                catch (Exception ee)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    res = ee.Message;
                    Console.WriteLine("Error retured when trying to retrieve data using SP: " + res);
                    Console.ResetColor();
                    return " Data did not get posted to url due to error=>" + res;
                }
                finally
                {
                    conn.Close();
                }
            }
            await Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(result))
                {
                    res = RestDataURL(result, URL).Result;
                    return;
                }

                if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(serviceMethodName))
                {
                    res = SoapPostDataURL(result, serviceMethodName, cafNo, transId, headers).Result;
                }
            });
            if (!string.IsNullOrEmpty(res))
            {
                return res;
            }
            return "The Post data did not return response";
        }


        /// <summary>
        /// This method gets the data from the SP and sends to URL
        /// </summary>
        public async Task<string> LCISMWRegistration()
        {
            // Same parameter set as GetDataFromCLARASP (transaction id, record id and output
            // parameter) and the same REST posting.
            String connectionString = ConfigurationManager.AppSettings["connectionString"];
            string res = string.Empty;
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                try
                {
                    conn.Open();
                    using (MySqlCommand sqlCmd = new MySqlCommand(spName, conn))
                    {
                        sqlCmd.CommandType = CommandType.StoredProcedure;
                        sqlCmd.Parameters.Add(new MySqlParameter("ptransid", transId));
                        sqlCmd.Parameters.Add(new MySqlParameter("precid", recid));
                        sqlCmd.Parameters.Add(new MySqlParameter("@jsondata_list", MySqlDbType.LongText));
                        sqlCmd.Parameters["@jsondata_list"].Direction = ParameterDirection.Output;
                        tempRes = sqlCmd.ExecuteScalar();
                        if (tempRes == DBNull.Value)
                        {
                            return res = "There is no data returned by the Stored Procedure";
                        }
                        else
                        {
                            result = (string)tempRes;
                        }
                    }
                }
                catch (Exception ee)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    res = ee.Message;
                    Console.WriteLine("Error retured when trying to retrieve data using SP: " + res);
                    Console.ResetColor();
                    return " Data did not get posted to url due to error=>" + res;
                }
                finally
                {
                    conn.Close();
                }
            }
            await Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(result))
                {
                    res = RestDataURL(result, URL).Result;
                    return;
                }

                if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(serviceMethodName))
                {
                    res = SoapPostDataURL(result, serviceMethodName, cafNo, transId, headers).Result;
                }
            });
            if (!string.IsNullOrEmpty(res))
            {
                return res;
            }
            return "The Post data did not return response";
        }
    }
}
