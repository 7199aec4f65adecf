using System;
using System.Threading.Tasks;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    public class DispatchTests
    {
        [Fact]
        public async Task A_REST_record_posts_the_JSON_of_its_procedure_to_its_site()
        {
            string cafid = Portal.Queue("eDistrict", "test_json");
            await new AsyncPassData().PassDataObj(Portal.Take(cafid));
            // The JSON is the text that test_json builds in the database, spaces after colons
            // included, so the test also checks that the non-ASCII letter reaches the site
            // unchanged.
            Assert.Equal(new[] { "{\"cafno\": \"" + cafid + "\", \"unit\": \"W\u00f6rks\"}" }, Portal.Posted(cafid));
        }

        [Theory]
        [InlineData("NewBoilerRegistration", "test_boiler", "{{\"transid\": \"TR-{0}\", \"cafid\": \"{0}\", \"recid\": \"REC-{0}\"}}")]
        [InlineData("BoilerCallLetter", "test_callletter", "{{\"recid\": \"REC-{0}\"}}")]
        [InlineData("LCContractRegistration", "test_transrec", "{{\"transid\": \"TR-{0}\", \"recid\": \"REC-{0}\"}}")]
        [InlineData("LCISMWRegistration", "test_transrec", "{{\"transid\": \"TR-{0}\", \"recid\": \"REC-{0}\"}}")]
        [InlineData("GenericNonCafAttachment", "test_generic", "{{\"transid\": \"TR-{0}\", \"cafno\": \"{0}\"}}")]
        public async Task Each_other_method_calls_its_procedure_with_its_own_parameters_and_posts_the_JSON(string method, string spname, string json)
        {
            string cafid = Portal.Queue(method, spname);
            await new AsyncPassData().PassDataObj(Portal.Take(cafid));
            Assert.Equal(new[] { string.Format(json, cafid) }, Portal.Posted(cafid));
        }

        [Fact]
        public async Task Failures_come_back_as_text()
        {
            // Each call queues and takes a fresh record.
            Func<string, string, Task<string>> post = (method, spname) => new AsyncPostData(Portal.Take(Portal.Queue(method, spname))).GetDataFromSP();

            Assert.Equal("There is no data returned by the Stored Procedure", await post("eDistrict", "test_null"));
            Assert.StartsWith(" Data did not get posted to url due to error=>", await post("eDistrict", "test_missing_procedure"));
            // test_text returns text that is not JSON, so the site answers 400 and that error's
            // message is what comes back.
            Assert.Equal("The remote server returned an error: (400) Bad Request.", await post("eDistrict", "test_text"));
            // Neither a REST nor a SOAP method: SoapHelper refuses it and nothing answers.
            Assert.Equal("The Post data did not return response", await post("UpdatePaymentStatusWebService", "test_json"));
            Assert.Equal("The Post data did not return response", await post(null, "test_json"));
        }
    }
}
