using System.Globalization;
using System.Text.RegularExpressions;
using Welrovel.Shared;

namespace Welrovel.Services
{
    public sealed partial class LocalizationService
    {
        /// <summary>
        /// The one instance, made with the private constructor on first use.
        /// </summary>
        public static LocalizationService Instance { get; } = new();

        /// <summary>
        /// User-selected language, used for interface text instead of the system setting.
        /// </summary>
        private AppLanguage _languageOverride;

        /// <summary>
        /// The language in use: the user's choice, or the system language when that choice is
        /// System. A system language other than Russian, Arabic or Chinese gives English.
        /// </summary>
        private AppLanguage CurrentLanguage => _languageOverride != AppLanguage.System
            ? _languageOverride
            : _systemLanguage switch
            {
                "ru" => AppLanguage.Russian,
                "ar" => AppLanguage.Arabic,
                "zh" => AppLanguage.Chinese,
                _ => AppLanguage.English
            };

        /// <summary>
        /// Stores the user's choice, System to follow the system language again, and applies its
        /// culture to the calling thread.
        /// </summary>
        public void SetLanguage(AppLanguage language)
        {
            _languageOverride = language;
            ApplyThreadCulture();
        }

        /// <summary>
        /// Text for the key in the language in use, or the key itself when that catalogue has no
        /// such key.
        /// </summary>
        public string Get(string key)
        {
            var catalogue = CurrentLanguage switch
            {
                AppLanguage.Russian => _russian,
                AppLanguage.Arabic => _arabic,
                AppLanguage.Chinese => _chinese,
                _ => _english
            };
            return catalogue.TryGetValue(key, out var text) ? text : key;
        }

        /// <summary>
        /// Server error message in the language in use. An exact match comes first; failing that,
        /// the message with its first number replaced by {0} is looked up and formatted with that
        /// number. English, and a message with no translation, come back unchanged.
        /// </summary>
        public string TranslateServerError(string message)
        {
            var table = CurrentLanguage switch
            {
                AppLanguage.Russian => _serverErrorsRussian,
                AppLanguage.Arabic => _serverErrorsArabic,
                AppLanguage.Chinese => _serverErrorsChinese,
                _ => null
            };
            if (table is null)
                return message;
            if (table.TryGetValue(message, out var text))
                return text;

            var number = Regex.Match(message, "[0-9]+");
            if (number.Success && table.TryGetValue(message.Remove(number.Index, number.Length).Insert(number.Index, "{0}"), out var format))
                return string.Format(CultureInfo.InvariantCulture, format, number.Value);
            return message;
        }

        /// <summary>
        /// Sets the UI and formatting culture of the calling thread to the language in use.
        /// </summary>
        private void ApplyThreadCulture()
        {
            var culture = CultureInfo.GetCultureInfo(CurrentLanguage switch
            {
                AppLanguage.Russian => "ru",
                AppLanguage.Arabic => "ar",
                AppLanguage.Chinese => "zh",
                _ => "en"
            });
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.CurrentCulture = culture;
        }
    }
}
