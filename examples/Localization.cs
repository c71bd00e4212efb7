#:project ../002_WelrovelServices/Welrovel.Services.csproj

// Sets the interface language, prints the text for a key, the translation of a server message
// when one is given, and the culture that the language applied.
// dotnet run examples/Localization.cs -- <System|English|Russian|Arabic|Chinese> <key> [server message]
using System.Globalization;
using Welrovel.Services;
using Welrovel.Shared;

var service = LocalizationService.Instance;
service.SetLanguage(Enum.Parse<AppLanguage>(args[0]));
Console.WriteLine(service.Get(args[1]));
if (args.Length > 2)
    Console.WriteLine(service.TranslateServerError(args[2]));
Console.WriteLine(CultureInfo.CurrentUICulture.Name);
