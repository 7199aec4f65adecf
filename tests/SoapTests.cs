using System;
using System.Threading.Tasks;
using System.Linq;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    public class SoapTests
    {
        [Fact]
        public async Task An_application_record_is_sent_to_the_application_service_and_its_reply_logged()
        {
            string cafid = Portal.Queue("GALLAROService", "test_application");
            await new AsyncPassData().PassDataObj(Portal.Take(cafid));
            var row = Portal.Rows("SELECT transid, sendto, status FROM WSLog WHERE cafno = @p0 AND frm = 'application'", cafid).Single();
            Assert.StartsWith("APP", (string)row[0]);
            // The reply's last two items, "1" and "Registered", are logged as sendto and status.
            Assert.Equal(new object[] { "1", "Registered" }, row.Skip(1));
        }

        [Fact]
        public async Task A_payment_record_is_sent_to_the_payment_service_and_its_reply_logged()
        {
            string cafid = Portal.Queue("GALLAROPaymentService", "test_payment");
            await new AsyncPassData().PassDataObj(Portal.Take(cafid));
            var row = Portal.Rows("SELECT cafno, sendto, status FROM WSLog WHERE transid = @p0 AND frm = 'payment'", "PAY-" + cafid).Single();
            // The two-item payment reply gives cafno its message, while sendto and status hold "0"
            // and "".
            Assert.Equal(new object[] { "Payment of 250 posted for application APP9", "0", "" }, row);
            // The procedure's XML puts NonTurnKey before TurnKey, so this shows that the value
            // reaches the TurnKey element.
            Assert.Contains("<TurnKey>Y</TurnKey>", StandIn.Server.Received.Single(r => r.Item2.Contains("PAY-" + cafid)).Item2);
        }

        [Fact]
        public async Task XML_that_does_not_parse_is_an_invalid_request()
        {
            string cafid = Portal.Queue("GALLAROService", "test_text");
            // test_text returns plain text, not XML.
            Assert.Equal("Invalid Request.", await new AsyncPostData(Portal.Take(cafid)).GetDataFromSP());
        }
    }
}
