using Welrovel.Shared;

namespace Welrovel.Services
{
    public sealed partial class LocalizationService
    {
        /// <summary>
        /// User-selected language, used for interface text instead of the system setting.
        /// </summary>
        private AppLanguage _languageOverride;
    }
}
