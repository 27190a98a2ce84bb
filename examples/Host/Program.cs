// The host engine's part, and no more: loads the plug-in, creates its IDAL by reflection, then turns
// each line of standard input into one IDAL call and prints the result. The ECR id is the first argument.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MelveDex.Engine.Domain.EFT;

string ecrId = args[0];
Assembly plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "MelveDex.Engine.Plugin.Verifone.Nordic.dll"));
var dal = (IDAL)Activator.CreateInstance(plugin.GetTypes().First(type => typeof(IDAL).IsAssignableFrom(type)), nonPublic: true);
dal.Initialize(connected => Console.WriteLine(connected ? "connected" : "disconnected"));

// The plug-in takes one request at a time, so commands queue behind each other; abort runs at once.
Task queue = Task.CompletedTask;
int transactionNumber = 0;
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length > 0)
    {
        if (words[0] == "abort")
        {
            _ = Run(Task.CompletedTask, words);
        }
        else
        {
            queue = Run(queue, words);
        }
    }
}
await queue;
dal.Cleanup();

async Task Run(Task previous, string[] words)
{
    await previous;
    try
    {
        Console.WriteLine(await Call(words));
    }
    catch (Exception e)
    {
        Console.WriteLine(e.GetType().Name + ": " + e.Message);
    }
}

async Task<object> Call(string[] words)
{
    switch (words[0])
    {
        case "login": return await dal.Login("1.0", "Host", "MelveDex", ecrId, ecrId);
        case "logout": return await dal.Logout(ecrId);
        case "purchase": return await dal.Purchase(Request(words[1], words[2], null));
        case "refund": return await dal.Refund(Request(words[1], words[2], words[3]));
        case "reversal": return await dal.Reversal(Request(words[1], null, words[2]));
        case "status": return await dal.GetLastTransaction(new VIMRequest { ECRId = ecrId, EFTTransactionId = words.ElementAtOrDefault(1) });
        case "raw": return await dal.GetLastTransactionRaw(ecrId);
        case "admin": return await dal.StartAdminService(ecrId);
        case "abort": await dal.Abort(ecrId); return "abort sent";
        default: return "unknown command " + words[0];
    }
}

VIMRequest Request(string amount, string currency, string password) => new VIMRequest
{
    ECRId = ecrId,
    TransactionId = (++transactionNumber).ToString(CultureInfo.InvariantCulture),
    TotalAmount = decimal.Parse(amount, CultureInfo.InvariantCulture),
    CurrencyType = currency == null ? default : Enum.Parse<CurrencyCode>(currency),
    Password = password
};
