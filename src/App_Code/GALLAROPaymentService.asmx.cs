/*
 * Posts one payment to the utility's payment-posting SOAP service and records the reply in MySQL.
 * Execute parses inputString as XML and reads fourteen fields by element-name substring. It sends
 * them in a single PaymentPosting call and passes the first two reply entries to GALLAROLog, which
 * runs SP_GALLARO_Response. On success the result text is stored in message and returned; parse,
 * service and reply-shape errors come back as strings instead of exceptions. The
 * ServicePointManager settings changed here are static, so they apply to every later outgoing HTTP
 * connection in the process.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Data;
using System.Net;
using System.Xml;
using MelraBex.gallaroPayment;

namespace MelraBex.App_Code
{
    /// <summary>
    /// Takes an XML request held in inputString, forwards its fields to the utility's
    /// payment-posting SOAP service and records the reply through SP_GALLARO_Response. Execute
    /// returns either the result message or an error text, and never throws for bad XML or a failed
    /// call.
    /// </summary>
    class GALLAROPaymentService : ISoap
    {
        public string cafNo { get; set; }
        public string headers { get; set; }
        /// <summary>
        /// Read by Execute as the whole request. It must hold one well-formed XML document, or
        /// Execute returns "Invalid Request." without calling the service.
        /// </summary>
        public string inputString { get; set; }
        public string transId { get; set; }

        /// <summary>
        /// Set only after a successful post and log call, then returned by Execute. On any failure
        /// Execute returns the error text and leaves this unchanged.
        /// </summary>
        public string message { get; set; }

        public string Execute()
        {
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                // Null, empty or malformed input makes LoadXml throw. The catch turns that into a
                // fixed reply, so no field lookup runs on a half-built document.
                xmlDocument.LoadXml(inputString);
            }
            catch (Exception)
            {
                return "Invalid Request.";
            }
            try
            {
                // Each lookup takes the first element in document order whose qualified name
                // contains the key, case-sensitively, and uses its trimmed text. A missing element
                // gives an empty string, which is still sent to the service. For example,
                // ns:UserName matches because name() includes the prefix, while username does not.
                string UserName = xmlDocument.SelectSingleNode("//*[contains(name(),'UserName')]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'UserName')]").InnerText.Trim() : string.Empty;
                string Password = xmlDocument.SelectSingleNode("//*[contains(name(),'Password')]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'Password')]").InnerText.Trim() : string.Empty;
                string ApplicationNum = xmlDocument.SelectSingleNode("//*[contains(name(),'ApplicationNum')]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'ApplicationNum')]").InnerText.Trim() : string.Empty;
                // Amount matches any element name that contains it, so the first such element in
                // the request supplies this value.
                string Amount = xmlDocument.SelectSingleNode("//*[contains(name(),'Amount')]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'Amount')]").InnerText.Trim() : string.Empty;
                string PaymentDate = xmlDocument.SelectSingleNode("//*[contains(name(),'PaymentDate')]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'PaymentDate')]").InnerText.Trim() : string.Empty;

                string TransactionId = xmlDocument.SelectSingleNode("//*[contains(name(),'TransactionId')]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'TransactionId')]").InnerText.Trim() : string.Empty;
                string PaymentType = xmlDocument.SelectSingleNode("//*[contains(name(),'PaymentType')]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'PaymentType')]").InnerText.Trim() : string.Empty;
                // "NonTurnKey" also contains "TurnKey", so the TurnKey lookup leaves it out.
                string TurnKey = xmlDocument.SelectSingleNode("//*[contains(name(),'TurnKey') and not(contains(name(),'NonTurnKey'))]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'TurnKey') and not(contains(name(),'NonTurnKey'))]").InnerText.Trim() : string.Empty;
                string NonTurnKey = xmlDocument.SelectSingleNode("//*[contains(name(),'NonTurnKey')]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'NonTurnKey')]").InnerText.Trim() : string.Empty;
                string SDPayMode = xmlDocument.SelectSingleNode("//*[contains(name(),'SDPayMode')]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'SDPayMode')]").InnerText.Trim() : string.Empty;

                string SCN_Type = xmlDocument.SelectSingleNode("//*[contains(name(),'SCN_Type')]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'SCN_Type')]").InnerText.Trim() : string.Empty;
                string FundTransferDate = xmlDocument.SelectSingleNode("//*[contains(name(),'FundTransferDate')]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'FundTransferDate')]").InnerText.Trim() : string.Empty;
                string UTRNum = xmlDocument.SelectSingleNode("//*[contains(name(),'UTRNum')]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'UTRNum')]").InnerText.Trim() : string.Empty;
                string ContractualLoad = xmlDocument.SelectSingleNode("//*[contains(name(),'ContractualLoad')]") != null ? xmlDocument.SelectSingleNode("//*[contains(name(),'ContractualLoad')]").InnerText.Trim() : string.Empty;

                // Turns off the Expect: 100-continue handshake, so the request body goes out with
                // the headers instead of waiting for an interim reply.
                ServicePointManager.Expect100Continue = false;
                ELNERIAPaymentPostingWS _paymentService = new ELNERIAPaymentPostingWS();
                // Set before PaymentPosting so that the call's connection can negotiate TLS 1.0,
                // 1.1 or 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // Arguments are positional, and SCN_Type is passed after FundTransferDate and
                // UTRNum rather than in the order it was read. Any added or moved field must
                // follow the proxy's parameter list.
                object[] Result = _paymentService.PaymentPosting(UserName, Password, ApplicationNum, Amount, PaymentDate, TransactionId, PaymentType, TurnKey, NonTurnKey, SDPayMode, FundTransferDate, UTRNum, SCN_Type, ContractualLoad);


                // A null Result, or a null entry in it, throws here, and the catch below returns
                // that exception's message.
                string[] reply = Array.ConvertAll(Result, x => x.ToString());

                // Sendto is always logged as "0" and status as empty for payment postings. The
                // "payment" marker passed inside GALLAROLog separates these rows from application
                // rows.
                GALLAROLog(reply[0], reply[1], "0", "");
                // Result[1] is the same entry logged as cafno, so a reply with fewer than two
                // entries has already thrown at the reply[1] read above.
                this.message = "Web Service Result : " + Result[1];
            }
            catch (Exception ex)
            {
                // A failed post is only printed to the console and returned as text. Nothing is
                // written to the database for it.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Error while posting data to web service " + ex.Message);
                Console.ResetColor();
                return ex.Message;
            }
            return this.message;
        }

        /// <summary>
        /// Calls SP_GALLARO_Response once with the given values. Database errors are written to the
        /// console only and never reach Execute, so a failed log still lets Execute report success.
        /// </summary>
        internal void GALLAROLog(string transid, string cafno, string sendto, string status)
        {
            // A new connection is opened for each log call and disposed by the using block.
            using (MySqlConnection con = new MySqlConnection(ConfigurationManager.AppSettings["connectionString"]))
            {
                try
                {
                    con.Open();
                    using (MySqlCommand cmd = new MySqlCommand("SP_GALLARO_Response", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add(new MySqlParameter("@transid", transid));
                        cmd.Parameters.Add(new MySqlParameter("@cafno", cafno));
                        cmd.Parameters.Add(new MySqlParameter("@sendto", sendto));
                        cmd.Parameters.Add(new MySqlParameter("@status", status));
                        cmd.Parameters.Add(new MySqlParameter("@frm", "payment"));
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Error while Logging in WSLog and ZENTETOR table: " + ex.Message);
                    Console.ResetColor();
                }
                finally
                {
                    // Runs even after a failed Open or query. The using block then disposes an
                    // already closed connection, which is a no-op.
                    con.Close();
                }
            }
        }

        public string SignedCertificateExecute(string uniqueAppId, string certificateType)
        {
            // Payment posting has no signed-certificate step, so any caller reaching this through
            // ISoap gets NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
