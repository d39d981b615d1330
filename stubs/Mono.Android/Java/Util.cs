// Stands in for Java.Util.Locale of Mono.Android: a locale named by its language tag ("ru-RU").
namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private readonly string _languageTag;

        private Locale(string languageTag)
        {
            _languageTag = languageTag;
        }

        public static Locale ForLanguageTag(string languageTag) => new Locale(languageTag);

        public override string ToString() => _languageTag?.Replace('-', '_');
    }
}
