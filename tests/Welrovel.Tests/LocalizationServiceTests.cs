/*
 * Checks LocalizationService through its one shared instance, made under a Russian system
 * language: catalogue text by key, the culture each language applies, the fallback for unknown
 * keys and the translation of server messages. The instance keeps the last language set, so each
 * test sets its own before asserting.
 */
using System.Globalization;
using Welrovel.Services;
using Welrovel.Shared;

namespace Welrovel.Tests;

// One class, so the tests that share the one instance never run at the same time.
public sealed class LocalizationServiceTests
{
    /// <summary>
    /// Initialised once, before any test uses it, so every test sees the same instance made under
    /// ru-RU.
    /// </summary>
    private static readonly LocalizationService Service = CreateWithSystemLanguage("ru-RU");

    // The instance reads the system language when it is made, so it is made here under a fixed
    // one, whatever the machine's own is.
    private static LocalizationService CreateWithSystemLanguage(string culture)
    {
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(culture);
        return LocalizationService.Instance;
    }

    [Theory]
    [InlineData(AppLanguage.English, "Connect", "en")]
    [InlineData(AppLanguage.Russian, "Подключить", "ru")]
    [InlineData(AppLanguage.Arabic, "اتصال", "ar")]
    [InlineData(AppLanguage.Chinese, "连接", "zh")]
    public void ChosenLanguageGivesItsCatalogueAndCulture(AppLanguage language, string text, string culture)
    {
        Service.SetLanguage(language);

        Assert.Equal(text, Service.Get("ButtonConnect"));
        Assert.Equal(culture, CultureInfo.CurrentUICulture.Name);
        // Both the UI culture and the formatting culture become the neutral culture, such as en,
        // not a regional one.
        Assert.Equal(culture, CultureInfo.CurrentCulture.Name);
    }

    [Fact]
    public void SystemFollowsTheSystemLanguageAgain()
    {
        Service.SetLanguage(AppLanguage.Chinese);
        Service.SetLanguage(AppLanguage.System);

        // The Chinese set just before must not stick: System returns to the ru-RU language read at
        // creation, applied as the neutral ru.
        Assert.Equal("Подключить", Service.Get("ButtonConnect"));
        Assert.Equal("ru", CultureInfo.CurrentUICulture.Name);
    }

    [Fact]
    public void UnknownKeyComesBackAsItself()
    {
        Service.SetLanguage(AppLanguage.Arabic);

        Assert.Equal("NoSuchKey", Service.Get("NoSuchKey"));
    }

    [Fact]
    public void ServerErrorsAreTranslatedByExactMatchOrWithTheirNumber()
    {
        Service.SetLanguage(AppLanguage.Russian);
        Assert.Equal("Неверный пароль", Service.TranslateServerError("Invalid password"));
        // A trailing period breaks the exact match, so the message comes back unchanged.
        Assert.Equal("Invalid password.", Service.TranslateServerError("Invalid password."));

        Service.SetLanguage(AppLanguage.Chinese);
        Assert.Equal("请求过于频繁，请在 5 分钟后重试。", Service.TranslateServerError("Too many requests. Try again in 5 min."));
        Assert.Equal("Try again in 5 hours.", Service.TranslateServerError("Try again in 5 hours."));
    }

    [Fact]
    public void ServerErrorsStayAsTheyAreInEnglish()
    {
        Service.SetLanguage(AppLanguage.English);

        Assert.Equal("Invalid password", Service.TranslateServerError("Invalid password"));
    }
}
