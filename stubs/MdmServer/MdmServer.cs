// Stand-in for the MDM server on the loopback prefix given: writes each post, and accepts a channel URI
// sent with its customer and device.
using System.Net;
using System.Text;
using System.Web;

MdmServer.Start(args[0], Console.WriteLine);
Thread.Sleep(Timeout.Infinite);

public static class MdmServer
{
    public static void Start(string prefix, Action<string> log)
    {
        HttpListener listener = new();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Task.Run(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                string path = context.Request.Url.AbsolutePath;
                log(path + " " + string.Join(" ", form.AllKeys.Select(key => key + "=" + form[key])));

                string reply = "OK";
                if (path == "/PushNotificationHandler")
                {
                    reply = new[] { "ChannelUri", "CustomerID", "DeviceID" }.All(key => !string.IsNullOrEmpty(form[key])) ? "PushNotification Uri Updated Succesfully" : "Refused";
                }
                context.Response.Close(Encoding.UTF8.GetBytes(reply), false);
            }
        });
    }
}
