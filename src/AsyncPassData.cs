using System;
using System.Threading.Tasks;

namespace MelraBex
{
    /// <summary>
    /// Posts one record through the AsyncPostData method that fits its serviceMethod and prints
    /// the text that comes back.
    /// </summary>
    public class AsyncPassData
    {
        public async Task PassDataObj(PushDataClass data)
        {
            AsyncPostData apd = new AsyncPostData(data);
            string res;
            switch (data.serviceMethod)
            {
                case "NewBoilerRegistration":
                    res = await apd.GetDataFromBoilerSP();
                    break;
                case "BoilerCallLetter":
                    res = await apd.GetDataFromCallLetterSP();
                    break;
                case "LCContractRegistration":
                    res = await apd.GetDataFromCLARASP();
                    break;
                case "LCISMWRegistration":
                    res = await apd.LCISMWRegistration();
                    break;
                case "GenericNonCafAttachment":
                    res = await apd.GenericNonCafAttachment();
                    break;
                default:
                    // Picks REST or SOAP by the method name itself.
                    res = await apd.GetDataFromSP();
                    break;
            }
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("Response for caf ID " + data.cafid + " : " + res);
            Console.ResetColor();
        }
    }
}
