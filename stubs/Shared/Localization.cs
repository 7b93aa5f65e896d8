// Stand-in for the host application's shared library (localization), which can't be had: only
// the members that the plug-in calls.
using System;
using System.Resources;
using System.Windows.Markup;

namespace Thorlabs.Device.Shared.Localization
{
    /// <summary>
    /// A service that gives localized strings.
    /// </summary>
    public interface ILocalizationService
    {
    }

    /// <summary>
    /// Gives the string named after each key from the resources named after the key type, in the
    /// key type's assembly.
    /// </summary>
    public class LocalizationServiceTemplate<TKey> : ILocalizationService
    {
        private readonly ResourceManager _resources = new ResourceManager(typeof(TKey).FullName, typeof(TKey).Assembly);

        public string GetLocalizationString(TKey key)
        {
            return _resources.GetString(key.ToString());
        }
    }

    /// <summary>
    /// Holds the registered localization service of a key type.
    /// </summary>
    public class LocalizationClassTemplate<TKey>
    {
        protected static ILocalizationService serviceInstance;
    }

    /// <summary>
    /// XAML markup extension that gives the localized string of Kind.
    /// </summary>
    public class LocalizationExtensionTemplate<TKey> : MarkupExtension
    {
        private readonly LocalizationServiceTemplate<TKey> _service;

        public LocalizationExtensionTemplate(LocalizationServiceTemplate<TKey> service)
        {
            _service = service;
        }

        public TKey Kind { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _service.GetLocalizationString(Kind);
        }
    }
}
