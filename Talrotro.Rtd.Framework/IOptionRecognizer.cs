/*
 * Contract whose single method takes an option key and value by reference and returns a bool.
 */
namespace Talrotro.Rtd.Framework
{
    public interface IOptionRecognizer
    {
        bool Recongnize(ref string key, ref string value);
    }
}
