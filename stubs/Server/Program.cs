// Stand-in for the events server and the maker's sign-in service, on the loopback URL given as
// the argument (e.g. http://127.0.0.1:5080/). PUT <product>/<version>/<userId>/<batch>: prints the
// path and the events received, answers 200. POST .../authTokens: answers a fresh userId, token and
// trackingId. Anything else: 404.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

var prefix = args[0];
var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine("Listening on " + prefix);

while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    var response = context.Response;
    var path = request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length);
    var body = new StreamReader(request.InputStream).ReadToEnd();

    if (request.HttpMethod == "PUT" && path.Split('/').Length == 4)
    {
        Console.WriteLine("PUT " + path);
        Console.Write(body);
    }
    else if (request.HttpMethod == "POST" && path.EndsWith("authTokens"))
    {
        var tokens = new { userData = new { userId = Guid.NewGuid().ToString() }, token = Guid.NewGuid().ToString(), trackingId = Guid.NewGuid().ToString() };
        var answer = JsonSerializer.Serialize(tokens);
        Console.WriteLine("authTokens for " + body + ": " + answer);
        response.OutputStream.Write(Encoding.UTF8.GetBytes(answer));
    }
    else
    {
        response.StatusCode = 404;
    }
    response.Close();
}
