/*
 * Holds process-wide ASN.1 encoding settings and creates configured encoders and decoders. The
 * encoding rule name plus encoder, decoder and type property tables live in static fields. Every
 * getter and setter validates the property name through `Asn1Factory` against the current rules.
 * `CreateEncoder` and `CreateDecoder` enable BER before creating the coder, then apply the active
 * property table, so property changes affect coders created afterwards.
 */
using System;
using System.Collections;

using OSS.Asn1rt;
using OSS.Asn1rt.Util;

namespace ber
{
    public class XsdFactory
    {
        private static string _encodingRules = "BER";

        private static Hashtable _encoderProperties_BER = new Hashtable();
        private static Hashtable _decoderProperties_BER = new Hashtable();

        /// <summary>
        /// The active tables start as the same objects as the BER tables, so setting an encoder or
        /// decoder property while BER is active changes the BER tables.
        /// </summary>
        private static Hashtable _encoderProperties = _encoderProperties_BER;
        private static Hashtable _decoderProperties = _decoderProperties_BER;
        /// <summary>
        /// Type properties are shared regardless of the selected rules.
        /// </summary>
        private static Hashtable _typeProperties = new Hashtable();

        /// <summary>
        /// Cached booleans mirror the string values in `_typeProperties` so the checks need no
        /// parsing.
        /// </summary>
        private static bool _isPreEncodingForConstructedOf = false;
        private static bool _isPostDecodingForConstructedOf = false;

        static XsdFactory()
        {
            
            //BER
            _encoderProperties_BER["validating"] = "true";
            _decoderProperties_BER["resolvingContent"] = "true";
            _decoderProperties_BER["validating"] = "true";

            //type
            _typeProperties["preEncodingForConstructedOf"] = "false";
            _typeProperties["postDecodingForConstructedOf"] = "false";
        }

        /// <summary>
        /// BER is enabled on every call, before each rules change and each coder creation.
        /// </summary>
        public static void Init()
        {
            Asn1Factory.enableEncodingRules("BER");
        }

        public static string EncodingRules
        {
            get { return XsdFactory._encodingRules; }
            set
            {
                Init();
                // The rule name is validated and normalized by `Asn1Factory` before it is stored.
                string rules = Asn1Factory.checkEncodingRules(value);
                XsdFactory._encodingRules = rules;
                // Only "BER" swaps the active tables; any other accepted rule keeps whichever
                // tables were active before.
                if ("BER".Equals(rules))
                {
                    XsdFactory._encoderProperties = XsdFactory._encoderProperties_BER;
                    XsdFactory._decoderProperties = XsdFactory._decoderProperties_BER;
                }
            }
        }

        public static void SetEncoderProperty(String property, String val)
        {
            Asn1Factory.checkEncoderProperty(property, _encodingRules);
            _encoderProperties[property] = val;
        }

        public static String GetEncoderProperty(String property)
        {
            Asn1Factory.checkEncoderProperty(property, _encodingRules);
            // A property never set returns null, because the `Hashtable` indexer yields null for a
            // missing key.
            return (String)_encoderProperties[property];
        }

        public static void SetDecoderProperty(String property, String val)
        {
            Asn1Factory.checkDecoderProperty(property, _encodingRules);
            _decoderProperties[property] = val;
        }

        public static String GetDecoderProperty(String property)
        {
            Asn1Factory.checkDecoderProperty(property, _encodingRules);
            return (String)_decoderProperties[property];
        }

        public static void SetTypeProperty(String property, String val)
        {
            Asn1Factory.checkTypeProperty(property, _encodingRules);
            // The string is stored before parsing, so a value other than "true" or "false" is kept
            // in the table but throws a `FormatException` and leaves the cached flag unchanged.
            _typeProperties[property] = val;
            if ("postDecodingForConstructedOf".Equals(property))
            {
                _isPostDecodingForConstructedOf = Boolean.Parse(val);
            }
            if ("preEncodingForConstructedOf".Equals(property))
            {
                _isPreEncodingForConstructedOf = Boolean.Parse(val);
            }
        }

        public static String GetTypeProperty(String property)
        {
            Asn1Factory.checkTypeProperty(property, _encodingRules);
            return (String)_typeProperties[property];
        }

        public static IDecoder CreateDecoder()
        {
            Init();
            IDecoder ret = Asn1Factory.createDecoder(_encodingRules);
            // The decoder receives the active decoder table as it stands at creation time.
            ret.SetProperties(_decoderProperties);
            return ret;
        }

        public static IEncoder CreateEncoder()
        {
            Init();
            IEncoder ret = Asn1Factory.createEncoder(_encodingRules);
            ret.SetProperties(_encoderProperties);
            return ret;
        }

        public static bool IsPreEncodingForConstructedOf()
        {
            return _isPreEncodingForConstructedOf;
        }

        public static bool IsPostDecodingForConstructedOf()
        {
            return _isPostDecodingForConstructedOf;
        }
    }
}
