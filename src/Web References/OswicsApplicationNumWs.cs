/*
 * Calls the remote SOAP operation that registers an application: the constructor points the client
 * at the endpoint named in application settings, and generateOswicsApplication sends thirty-four
 * strings as one wrapped document/literal request and returns the result array from the reply.
 */
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace MelraBex.gallaroServices
{
    /// <summary>
    /// Web-reference client of the utility's application service. Its URL is the appSetting
    /// OswicsApplicationNumWsUrl.
    /// </summary>
    [WebServiceBinding(Name = "OswicsApplicationNumWsSoap", Namespace = "http://tempuri.org/")]
    public class OswicsApplicationNumWs : SoapHttpClientProtocol
    {
        public OswicsApplicationNumWs()
        {
            // The endpoint is fixed when the instance is built; an absent setting leaves Url null
            // for this instance.
            this.Url = ConfigurationManager.AppSettings["OswicsApplicationNumWsUrl"];
        }

        /// <summary>
        /// With the wrapped style, each parameter name becomes the element name inside the request,
        /// so renaming one, such as SecondContracualLoad with its spelling as it stands, changes
        /// what the service receives.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/generateOswicsApplication", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public object[] generateOswicsApplication(string userName, string oswicsPassword, string CAFNum, string oswicsMailId, string RegionDistrict, string CCC, string typeOfIndustry, string FirstContractualLoad, string FirstName, string LastName, string ConsumerType, string location, string PanNumber, string SupplyVolt, string ownership, string MailingAddrHouseNo, string StreetNo, string Addr1, string Addr2, string PinCode, string MobNum, string consumerCategory, string MeterCostDeposited, string NumOfInstall, string MeterPhase, string TurnNonTurnKey, string attachment, string SecondContracualLoad, string ThirdContractualLoad, string FourthContractualLoad, string FifthContractualLoad, string ServiceLocationPincode, string landAttachment, string PhotoAttachment)
        {
            // Invoke matches this array to the parameter list by position, so its order must
            // follow the signature exactly, or values land in the wrong elements.
            object[] results = this.Invoke("generateOswicsApplication", new object[] { userName, oswicsPassword, CAFNum, oswicsMailId, RegionDistrict, CCC, typeOfIndustry, FirstContractualLoad, FirstName, LastName, ConsumerType, location, PanNumber, SupplyVolt, ownership, MailingAddrHouseNo, StreetNo, Addr1, Addr2, PinCode, MobNum, consumerCategory, MeterCostDeposited, NumOfInstall, MeterPhase, TurnNonTurnKey, attachment, SecondContracualLoad, ThirdContractualLoad, FourthContractualLoad, FifthContractualLoad, ServiceLocationPincode, landAttachment, PhotoAttachment });
            // The reply's result is the first and only entry of results; each of its items comes
            // back as one element of the returned array.
            return (object[])results[0];
        }
    }
}
