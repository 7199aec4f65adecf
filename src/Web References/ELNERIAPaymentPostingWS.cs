/*
 * Calls one remote SOAP operation over HTTP through SoapHttpClientProtocol: the constructor takes
 * the endpoint from application settings, and PaymentPosting sends its fourteen strings as one
 * wrapped document/literal request and returns the reply's result as an object array.
 */
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace MelraBex.gallaroPayment
{
    /// <summary>
    /// Web-reference client of the utility's payment-posting service. Its URL is the appSetting
    /// ELNERIAPaymentPostingWSUrl.
    /// </summary>
    [WebServiceBinding(Name = "ELNERIAPaymentPostingWSSoap", Namespace = "http://tempuri.org/")]
    public class ELNERIAPaymentPostingWS : SoapHttpClientProtocol
    {
        public ELNERIAPaymentPostingWS()
        {
            // Url is read once here, so every call on this instance goes to the configured
            // endpoint unless Url is changed afterwards.
            this.Url = ConfigurationManager.AppSettings["ELNERIAPaymentPostingWSUrl"];
        }

        [SoapDocumentMethod("http://tempuri.org/PaymentPosting", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public object[] PaymentPosting(string UserName, string Password, string ApplicationNum, string Amount, string PaymentDate, string TransactionId, string PaymentType, string TurnKey, string NonTurnKey, string SDPayMode, string FundTransferDate, string UTRNum, string SCN_Type, string ContractualLoad)
        {
            object[] results = this.Invoke("PaymentPosting", new object[] { UserName, Password, ApplicationNum, Amount, PaymentDate, TransactionId, PaymentType, TurnKey, NonTurnKey, SDPayMode, FundTransferDate, UTRNum, SCN_Type, ContractualLoad });
            // With no out parameters, Invoke's array holds just the operation's result, which is
            // cast to object[].
            return (object[])results[0];
        }
    }
}
