/*
 * Submits one new-connection application to the utility's application-generation SOAP service and
 * records the returned identifiers in MySQL. Execute parses inputString as XML and reads each
 * field by element-name substring. It passes those fields positionally to
 * generateOswicsApplication, then maps up to four reply entries onto transid, cafno, sendto and
 * status for GALLAROLog. On success, message is set to the transaction and CAF identifiers. Every
 * failure is returned as text instead of being thrown.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Data;
using System.Net;
using System.Security.Policy;
using System.Security.Principal;
using System.Xml;
using MelraBex.gallaroServices;

namespace MelraBex.App_Code
{
    /// <summary>
    /// Takes an XML application request held in inputString, sends it to the utility's
    /// application-generation SOAP service and logs the returned identifiers through
    /// SP_GALLARO_Response, with the "application" marker. Execute is implemented explicitly, so it
    /// can only be called through an ISoap reference.
    /// </summary>
    class GALLAROService : ISoap
    {
        /// <summary>
        /// The whole request. Execute reads nothing else from this object apart from writing
        /// message.
        /// </summary>
        public string inputString { get; set; }
        public string cafNo { get; set; }
        public string transId { get; set; }
        public string headers { get; set; }
        /// <summary>
        /// Written only at the end of a successful run, so after a failure it keeps whatever it
        /// held before.
        /// </summary>
        public string message { get; set; }
        /// <summary>
        /// Returns "Invalid Request." for XML that does not parse. Every later failure is caught and
        /// returned as the exception message instead of being thrown.
        /// </summary>
        string ISoap.Execute()
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // Null, empty or malformed XML makes LoadXml throw, and the fixed reply below is
                // returned before the service proxy is created.
                doc.LoadXml(inputString);
            }
            catch (Exception)
            {
                return "Invalid Request.";
            }
            try
            {
                // The proxy is built inside the try, so a failure in its constructor is also
                // returned as a message rather than thrown.
                var _applicationService = new gallaroServices.OswicsApplicationNumWs();
                // Lookups are case-sensitive substring matches on the qualified element name. Here
                // userName would not match an element named UserName, which the payment service
                // looks for. The first matching element in document order wins, and a missing one
                // becomes an empty string.
                string userName = doc.SelectSingleNode("//*[contains(name(),'userName')]") != null ? doc.SelectSingleNode("//*[contains(name(),'userName')]").InnerText.Trim() : string.Empty;
                // Only containment is checked, so Password also matches longer names that include
                // it, and the first such element supplies the value.
                string oswicsPassword = doc.SelectSingleNode("//*[contains(name(),'Password')]") != null ? doc.SelectSingleNode("//*[contains(name(),'Password')]").InnerText.Trim() : string.Empty;
                string CAFNum = doc.SelectSingleNode("//*[contains(name(),'CAFNum')]") != null ? doc.SelectSingleNode("//*[contains(name(),'CAFNum')]").InnerText.Trim() : string.Empty;
                string oswicsMailId = doc.SelectSingleNode("//*[contains(name(),'MailId')]") != null ? doc.SelectSingleNode("//*[contains(name(),'MailId')]").InnerText.Trim() : string.Empty;
                string RegionDistrict = doc.SelectSingleNode("//*[contains(name(),'RegionDistrict')]") != null ? doc.SelectSingleNode("//*[contains(name(),'RegionDistrict')]").InnerText.Trim() : string.Empty;
                // CCC matches any element name that contains those three letters, so other field
                // names must not contain that sequence.
                string CCC = doc.SelectSingleNode("//*[contains(name(),'CCC')]") != null ? doc.SelectSingleNode("//*[contains(name(),'CCC')]").InnerText.Trim() : string.Empty;
                string typeOfIndustry = doc.SelectSingleNode("//*[contains(name(),'typeOfIndustry')]") != null ? doc.SelectSingleNode("//*[contains(name(),'typeOfIndustry')]").InnerText.Trim() : string.Empty;
                // This value is not passed to the service; the call below uses FirstContractualLoad
                // instead.
                string ContractualLoad = doc.SelectSingleNode("//*[contains(name(),'ContractualLoad')]") != null ? doc.SelectSingleNode("//*[contains(name(),'ContractualLoad')]").InnerText.Trim() : string.Empty;
                string FirstName = doc.SelectSingleNode("//*[contains(name(),'FirstName')]") != null ? doc.SelectSingleNode("//*[contains(name(),'FirstName')]").InnerText.Trim() : string.Empty;
                string LastName = doc.SelectSingleNode("//*[contains(name(),'LastName')]") != null ? doc.SelectSingleNode("//*[contains(name(),'LastName')]").InnerText.Trim() : string.Empty;
                string ConsumerType = doc.SelectSingleNode("//*[contains(name(),'ConsumerType')]") != null ? doc.SelectSingleNode("//*[contains(name(),'ConsumerType')]").InnerText.Trim() : string.Empty;
                // The lower-case key location does not match ServiceLocationAddress or
                // ServiceLocationPincode, because XPath contains is case-sensitive.
                string location = doc.SelectSingleNode("//*[contains(name(),'location')]") != null ? doc.SelectSingleNode("//*[contains(name(),'location')]").InnerText.Trim() : string.Empty;
                string PanNumber = doc.SelectSingleNode("//*[contains(name(),'PanNumber')]") != null ? doc.SelectSingleNode("//*[contains(name(),'PanNumber')]").InnerText.Trim() : string.Empty;
                string SupplyVolt = doc.SelectSingleNode("//*[contains(name(),'SupplyVolt')]") != null ? doc.SelectSingleNode("//*[contains(name(),'SupplyVolt')]").InnerText.Trim() : string.Empty;
                string ownership = doc.SelectSingleNode("//*[contains(name(),'ownership')]") != null ? doc.SelectSingleNode("//*[contains(name(),'ownership')]").InnerText.Trim() : string.Empty;
                string MailingAddrHouseNo = doc.SelectSingleNode("//*[contains(name(),'MailingAddrHouseNo')]") != null ? doc.SelectSingleNode("//*[contains(name(),'MailingAddrHouseNo')]").InnerText.Trim() : string.Empty;
                string StreetNo = doc.SelectSingleNode("//*[contains(name(),'StreetNo')]") != null ? doc.SelectSingleNode("//*[contains(name(),'StreetNo')]").InnerText.Trim() : string.Empty;
                string Addr1 = doc.SelectSingleNode("//*[contains(name(),'Addr1')]") != null ? doc.SelectSingleNode("//*[contains(name(),'Addr1')]").InnerText.Trim() : string.Empty;
                string Addr2 = doc.SelectSingleNode("//*[contains(name(),'Addr2')]") != null ? doc.SelectSingleNode("//*[contains(name(),'Addr2')]").InnerText.Trim() : string.Empty;
                // PinCode, with a capital C, does not pick up ServiceLocationPincode, which uses a
                // lower-case c.
                string PinCode = doc.SelectSingleNode("//*[contains(name(),'PinCode')]") != null ? doc.SelectSingleNode("//*[contains(name(),'PinCode')]").InnerText.Trim() : string.Empty;
                string MobNum = doc.SelectSingleNode("//*[contains(name(),'MobNum')]") != null ? doc.SelectSingleNode("//*[contains(name(),'MobNum')]").InnerText.Trim() : string.Empty;
                string consumerCategory = doc.SelectSingleNode("//*[contains(name(),'consumerCategory')]") != null ? doc.SelectSingleNode("//*[contains(name(),'consumerCategory')]").InnerText.Trim() : string.Empty;
                string MeterCostDeposited = doc.SelectSingleNode("//*[contains(name(),'MeterCostDeposited')]") != null ? doc.SelectSingleNode("//*[contains(name(),'MeterCostDeposited')]").InnerText.Trim() : string.Empty;
                string NumOfInstall = doc.SelectSingleNode("//*[contains(name(),'NumOfInstall')]") != null ? doc.SelectSingleNode("//*[contains(name(),'NumOfInstall')]").InnerText.Trim() : string.Empty;
                string MeterPhase = doc.SelectSingleNode("//*[contains(name(),'MeterPhase')]") != null ? doc.SelectSingleNode("//*[contains(name(),'MeterPhase')]").InnerText.Trim() : string.Empty;
                // Neither "TurnNonTurnKey" nor "TurnKeyNonTurnKey" contains the other, but both
                // contain "NonTurnKey". Keep the keys distinct when adding fields, because lookups
                // match substrings.
                string TurnNonTurnKey = doc.SelectSingleNode("//*[contains(name(),'TurnNonTurnKey')]") != null ? doc.SelectSingleNode("//*[contains(name(),'TurnNonTurnKey')]").InnerText.Trim() : string.Empty;
                // The lower-case key attachment does not match landAttachment or PhotoAttachment,
                // so the three attachments are read independently.
                string attachment = doc.SelectSingleNode("//*[contains(name(),'attachment')]") != null ? doc.SelectSingleNode("//*[contains(name(),'attachment')]").InnerText.Trim() : string.Empty;
                string FirstContractualLoad = doc.SelectSingleNode("//*[contains(name(),'FirstContractualLoad')]") != null ? doc.SelectSingleNode("//*[contains(name(),'FirstContractualLoad')]").InnerText.Trim() : string.Empty;
                string TurnKeyNonTurnKey = doc.SelectSingleNode("//*[contains(name(),'TurnKeyNonTurnKey')]") != null ? doc.SelectSingleNode("//*[contains(name(),'TurnKeyNonTurnKey')]").InnerText.Trim() : string.Empty;
                string SecondContracualLoad = doc.SelectSingleNode("//*[contains(name(),'SecondContracualLoad')]") != null ? doc.SelectSingleNode("//*[contains(name(),'SecondContracualLoad')]").InnerText.Trim() : string.Empty;
                string ThirdContractualLoad = doc.SelectSingleNode("//*[contains(name(),'ThirdContractualLoad')]") != null ? doc.SelectSingleNode("//*[contains(name(),'ThirdContractualLoad')]").InnerText.Trim() : string.Empty;
                string FourthContractualLoad = doc.SelectSingleNode("//*[contains(name(),'FourthContractualLoad')]") != null ? doc.SelectSingleNode("//*[contains(name(),'FourthContractualLoad')]").InnerText.Trim() : string.Empty;
                string FifthContractualLoad = doc.SelectSingleNode("//*[contains(name(),'FifthContractualLoad')]") != null ? doc.SelectSingleNode("//*[contains(name(),'FifthContractualLoad')]").InnerText.Trim() : string.Empty;
                string ServiceLocationAddress = doc.SelectSingleNode("//*[contains(name(),'ServiceLocationAddress')]") != null ? doc.SelectSingleNode("//*[contains(name(),'ServiceLocationAddress')]").InnerText.Trim() : string.Empty;
                string ServiceLocationPincode = doc.SelectSingleNode("//*[contains(name(),'ServiceLocationPincode')]") != null ? doc.SelectSingleNode("//*[contains(name(),'ServiceLocationPincode')]").InnerText.Trim() : string.Empty;
                string landAttachment = doc.SelectSingleNode("//*[contains(name(),'landAttachment')]") != null ? doc.SelectSingleNode("//*[contains(name(),'landAttachment')]").InnerText.Trim() : string.Empty;
                string PhotoAttachment = doc.SelectSingleNode("//*[contains(name(),'PhotoAttachment')]") != null ? doc.SelectSingleNode("//*[contains(name(),'PhotoAttachment')]").InnerText.Trim() : string.Empty;

                // Turns off the Expect: 100-continue handshake, so the request body is sent with
                // the headers.
                ServicePointManager.Expect100Continue = false;
                // Process-wide static setting, applied before the call so its connection can
                // negotiate TLS 1.0, 1.1 or 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // Arguments are positional and their order differs from the extraction order, so a
                // new field must go where the proxy's parameter list expects it. For example,
                // FirstContractualLoad goes eighth, straight after typeOfIndustry.
                // SecondContracualLoad through FifthContractualLoad come after attachment,
                // followed by ServiceLocationPincode and the land and photo attachments.
                var Result = _applicationService.generateOswicsApplication(userName, oswicsPassword, CAFNum, oswicsMailId, RegionDistrict, CCC, typeOfIndustry, FirstContractualLoad, FirstName, LastName, ConsumerType, location, PanNumber, SupplyVolt, ownership, MailingAddrHouseNo, StreetNo, Addr1, Addr2, PinCode, MobNum, consumerCategory, MeterCostDeposited, NumOfInstall, MeterPhase, TurnNonTurnKey, attachment, SecondContracualLoad, ThirdContractualLoad, FourthContractualLoad, FifthContractualLoad, ServiceLocationPincode, landAttachment, PhotoAttachment);

                // A null Result, or a null entry in it, throws here, and the catch below returns
                // that message.
                string[] reply = Array.ConvertAll(Result, x => x.ToString());

                string transid = string.Empty;
                string cafno = string.Empty;
                string sendto = string.Empty;
                string status = string.Empty;

                // Each slot is read only if the reply is long enough, so a short reply logs empty
                // strings instead of throwing. For example, a two-entry reply gives transid and
                // cafno from entries 0 and 1 and leaves sendto and status empty. Entries past the
                // fourth are ignored.
                transid = reply.Length > 0 ? reply[0] : "";
                cafno = reply.Length > 1 ? reply[1] : "";
                sendto = reply.Length > 2 ? reply[2] : "";
                status = reply.Length > 3 ? reply[3] : "";


                // The log runs before message is set. Errors from opening the connection or
                // running the procedure are caught inside GALLAROLog, so a failed insert still
                // leads to a success message.
                GALLAROLog(transid, cafno, sendto, status);
                // An empty transid and cafno still produce a success text: "Web Service Result :"
                // followed by two spaces.
                this.message = "Web Service Result : " + transid + " " + cafno;

            }
            catch (Exception ex)
            {
                // Errors are only printed to the console and returned. Nothing is logged to the
                // database for a failed call.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Error while posting data to web service " + ex.Message);
                Console.ResetColor();
                return ex.Message;
            }

            return this.message;
        }

        /// <summary>
        /// Runs SP_GALLARO_Response once per call on a new connection. Errors from Open or the
        /// query are printed to the console and not rethrown.
        /// </summary>
        internal void GALLAROLog(string transid, string cafno, string sendto, string status)
        {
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
                        // The literal "application" marks these rows. GALLAROPaymentService writes
                        // to the same procedure with "payment".
                        cmd.Parameters.Add(new MySqlParameter("@frm", "application"));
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
                    // Runs even after a failed Open or query. Disposing the closed connection
                    // afterwards is a no-op.
                    con.Close();
                }
            }
        }

        public string SignedCertificateExecute(string uniqueAppId, string certificateType)
        {
            // This service has no signed-certificate step, so callers reaching this through ISoap
            // get NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
