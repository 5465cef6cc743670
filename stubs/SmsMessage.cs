// Stand-in for Microsoft.WindowsMobile.PocketOutlook, the SMS service of the handheld's phone:
// only the members that the program calls. Send writes the number and the text to standard output.
using System;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class SmsMessage
    {
        string number;
        string text;

        public SmsMessage(string number, string text)
        {
            this.number = number;
            this.text = text;
        }

        public void Send()
        {
            Console.WriteLine("SMS to " + number + ": " + text);
        }
    }
}
