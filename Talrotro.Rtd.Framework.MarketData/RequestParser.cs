/*
 * Turns text arguments into the securities, fields, field overrides and options of a market-data
 * request. Parse splits the security and field lists on comma, semicolon and newline and resolves
 * each piece through Security validation or the adapter's field table. It then hands each named
 * argument with a non-empty value to an option recognizer and treats the rest as field overrides.
 * Failures are converted into RtdException types, and ParseDataRequest builds a one-security
 * Request from the results.
 */
using System;
using System.Collections.Generic;

using Talrotro.Api;
using Talrotro.Api.DataTypes;
using Talrotro.Rtd.Framework;
using Talrotro.Util;
using Talrotro.Util.Collections;

namespace Talrotro.Rtd.Framework.MarketData
{
    public class RequestParser
    {
        private readonly bool allowMultipleSecurities;
        private readonly bool allowMultipleFields;

        /// <summary>
        /// These four arrays stay null until Parse sets them, so read them or call AddFields only
        /// after Parse.
        /// </summary>
        private Security[] securities;
        private Field[] fields;
        private OverrideFieldValue[] overrides;
        private KeyValue[] options;

        private readonly char[]delimiters = new char[]{',', ';', '\n'};

        /// <summary>
        /// Recognizes nothing, so under it every named argument with a non-empty value becomes a
        /// field override.
        /// </summary>
        private sealed class NoOptions : IOptionRecognizer
        {
            public bool Recongnize(ref string key, ref string value)
            {
                return false;
            }
        }

        /// <summary>
        /// A request for one security (argument 0) and one field (argument 1), with the
        /// "Field=Value" overrides that follow them; a missing argument reads as null.
        /// </summary>
        internal static Request ParseDataRequest(IStringList args)
        {
            IStringList safeArgs = new StringListSafe(args, 2);
            // Both flags are false, so text holding more than one security or field throws, which
            // is why Securities[0] below is the only entry.
            RequestParser parser = new RequestParser(false, false);
            parser.Parse(safeArgs[0], safeArgs[1],
                new KeyValueReaderTrim(new NamedParamsReader(new StringListSubset(safeArgs, 2))), new NoOptions());

            Request request = new Request();
            request.Securities.Add(parser.Securities[0]);
            // Goes through AddFields so that a rejection by the collection surfaces as
            // InvalidField rather than ArgumentException.
            parser.AddFields(request.Fields);
            foreach (OverrideFieldValue overrideValue in parser.Overrides)
                request.OverrideFieldValues.Add(overrideValue);
            return request;
        }

        public RequestParser(bool allowMultipleSecurities, bool allowMultipleFields)
        {
            this.allowMultipleSecurities = allowMultipleSecurities;
            this.allowMultipleFields = allowMultipleFields;
        }
        public Security[] Securities
        {
            get { return securities; }
        }
        public Field[] Fields
        {
            get { return fields; }
        }
        public OverrideFieldValue[] Overrides
        {
            get { return overrides; }
        }
        public KeyValue[] Options
        {
            get { return options; }
        }
        /// <summary>
        /// Runs securities, then fields, then named arguments, so a bad security is reported first;
        /// if a later step throws, arrays set by earlier steps keep their new values while the rest
        /// keep those of the previous call.
        /// </summary>
        public void Parse(string securityList, string fieldList, IKeyValueReader  optionalArgs, IOptionRecognizer optionRecognizer)
        {
            securities = ParseSecurities(securityList);
            fields = ParseFields(fieldList);
            ParseOptionalArgs(optionalArgs, optionRecognizer, out overrides, out options);
        }

        public void AddFields(FieldCollection target)
        {
            try
            {
                target.AddRange(this.fields);
            }
            catch (ArgumentException e)
            {
                throw new RtdException.InvalidField(e);
            }
        }
        /// <summary>
        /// An adapter that has not started passes through unchanged so callers can tell it apart;
        /// any other lookup failure becomes InvalidField with the cause inside.
        /// </summary>
        public static Field ParseField(string mnemonic)
        {
            try
            {
                return MarketDataAdapter.FieldTable[mnemonic];
            }
            catch(MarketDataAdapterNotStartedException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new RtdException.InvalidField(e);
            }
        }

        private Field[] ParseFields(string fieldArr)
        {
            // A null list, zero pieces, or more than one piece when multiple fields are not
            // allowed all throw InvalidField with no inner exception.
            if (fieldArr == null)
            {
                throw new RtdException.InvalidField(null);
            }
            StringSplitter splitter = new StringSplitter(fieldArr, delimiters);
            string[] fieldMnemonics = splitter.Data;

            int size = fieldMnemonics.Length;
            if (size == 0)
            {
                throw new RtdException.InvalidField(null);
            }
            if (size > 1 && !allowMultipleFields)
            {
                throw new RtdException.InvalidField(null);
            }
            Field[] result = new Field[size];
            // Mnemonics resolve one by one, so the first unknown one aborts the whole list.
            for (int i = 0; i < size; ++i)
            {
                result[i] = ParseField(fieldMnemonics[i]);
            }
            return result;
        }
        public static Security ParseSecurity(string mnemonic)
        {
            // Every exception raised here, including the InvalidSecurity for a failed Validate,
            // leaves wrapped in a further InvalidSecurity.
            try
            {
                if (!Security.Validate(mnemonic))
                    throw new RtdException.InvalidSecurity (new ArgumentException("Security validation failed"));
                return new Security(mnemonic);
            }
            catch (Exception e)
            {
                throw new RtdException.InvalidSecurity(e);
            }
        }
        private Security[] ParseSecurities(string securityArr)
        {
            if (securityArr == null)
            {
                throw new RtdException.InvalidSecurity(null);
            }
            StringSplitter splitter = new StringSplitter(securityArr, delimiters);
            string[] secMnemonics = splitter.Data;

            int size = secMnemonics.Length;
            // For example, with multiple securities disallowed, a list the splitter cuts into two
            // pieces throws here before either piece is validated.
            if (size == 0 || (size > 1 && !allowMultipleSecurities))
            {
                throw new RtdException.InvalidSecurity(null);
            }

            Security[] result = new Security[size];
            for (int i = 0; i < size; ++i)
            {
                result[i] = ParseSecurity(secMnemonics[i]);
            }
            return result;
        }
        /// <summary>
        /// Walks the reader once and keeps argument order; the out arrays are assigned only after
        /// every pair has been handled, so a throw leaves them untouched.
        /// </summary>
        private static void ParseOptionalArgs(IKeyValueReader  optionalArgs, IOptionRecognizer optionRecognizer, out OverrideFieldValue[] overrides, out KeyValue[] options)
        {
            List<OverrideFieldValue> tempOverride = new List<OverrideFieldValue>();
            List<KeyValue> tempOptions = new List<KeyValue>();

            try
            {
                while (optionalArgs.MoveNext())
                {
                    string key = optionalArgs.Current.Key;
                    string value = optionalArgs.Current.Value;

                    // A pair whose value is empty, such as key K with value "", is skipped and
                    // becomes neither an option nor an override.
                    if (value == string.Empty)
                    {
                    }
                    else if (optionRecognizer.Recongnize(ref key, ref value))
                    {
                        // The recognizer may rewrite key and value through ref, and the rewritten
                        // pair is what gets stored.
                        tempOptions.Add(new KeyValue(key, value));
                    }
                    else
                    {
                        // Any key that is not an option must be a field mnemonic; an unknown one
                        // throws InvalidField, which is converted below.
                        Field field = ParseField(key);
                        tempOverride.Add(new OverrideFieldValue(field, value));
                    }
                }

                overrides = tempOverride.ToArray();
                options = tempOptions.ToArray();
            }
            catch (RtdException.InvalidField e)
            {
                // Field, reader and recognizer errors all surface as InvalidParameter; others,
                // such as the adapter-not-started exception, propagate unchanged.
                throw new RtdException.InvalidParameter(e);
            }
            catch (KeyValueReaderException e)
            {
                throw new RtdException.InvalidParameter(e);
            }
            catch (OptionRecognizerException e)
            {
                throw new RtdException.InvalidParameter(e);
            }
        }
    }
}
