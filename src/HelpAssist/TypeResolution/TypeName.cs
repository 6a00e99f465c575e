/*
 * Parses C#-style type names such as "Dictionary<string, List<int>>" into a tree of names with
 * type arguments, and turns a parsed node into its metadata form with an arity suffix.
 * TryParseCore is a recursive scanner over a shared index. Each call reads one name and any
 * bracketed arguments, then leaves the index at the first character it did not use, and callers
 * rely on that position to continue scanning.
 */
using DevExpress.Diagnostics;
using System;
using System.Collections.Generic;
using System.Text;

namespace DevExpress.HelpAssist.TypeResolution {
    public class TypeName {
        readonly List<TypeName> typeArguments = new List<TypeName>();
        public string Name { get; private set; }
        public IEnumerable<TypeName> TypeArguments { get { return typeArguments; } }
        /// <summary>
        /// Advances index past whitespace and reports whether any was skipped; the caller uses that
        /// to decide whether a space ends the current name.
        /// </summary>
        static bool SkipSpaces(string input, ref int index) {
            bool spaceSkipped = false;
            while(index < input.Length && char.IsWhiteSpace(input[index])) {
                index++;
                spaceSkipped = true;
            }
            return spaceSkipped;
        }
        /// <summary>
        /// Letters, digits and dots build the name, and any other character except '&lt;' ends it
        /// without being consumed, so for "int&gt;" the name is "int" and index stops on '&gt;'.
        /// Spaces around a dot are dropped, so "System . String" gives "System.String", while "A B"
        /// stops before "B". A call that starts on a stop character returns true with an empty name
        /// and the index unchanged.
        /// </summary>
        internal static bool TryParseCore(string input, ref int index, out TypeName result) {
            result = null;
            if(string.IsNullOrEmpty(input))
                return false;
            if(index < 0 || index >= input.Length)
                return false;
            result = new TypeName();
            StringBuilder sb = new StringBuilder();
            List<TypeName> arguments = new List<TypeName>();
            bool canBeSpace = false;
            while(index < input.Length) {
                bool skipSpaces = SkipSpaces(input, ref index);
                if(index >= input.Length)
                    break;
                if(char.IsLetterOrDigit(input[index])) {
                    if(sb.Length > 0) {
                        if(skipSpaces && !canBeSpace)
                            break;
                    }
                    sb.Append(input[index]);
                    canBeSpace = false;
                    index++;
                    continue;
                }
                if(input[index] == '.') {
                    sb.Append(input[index]);
                    canBeSpace = true;
                    index++;
                    continue;
                }
                // Each argument is parsed by a recursive call and must be followed by ',' or '>';
                // reaching the end of the input or any other character makes this call return
                // false. After '>' scanning stops, so any text after the closing bracket is left
                // for the caller.
                if(input[index] == '<') {
                    index++;
                    bool closed = false;
                    while(!closed) {
                        TypeName argument = null;
                        if(TryParseCore(input, ref index, out argument) == false)
                            return false;
                        if(index >= input.Length)
                            return false;
                        arguments.Add(argument);
                        SkipSpaces(input, ref index);
                        if(input[index] == ',') {
                            index++;
                            continue;
                        }
                        if(input[index] == '>') {
                            closed = true;
                            index++;
                            continue;
                        }
                        return false;
                    }
                    if(closed)
                        break;
                }
                break;
            }
            result.Name = sb.ToString();
            result.typeArguments.AddRange(arguments);
            return true;
        }
        public static bool TryParse(string input, out TypeName result) {
            int index = 0;
            return TryParseCore(input, ref index, out result);
        }
        /// <summary>
        /// Reads consecutive names until a parse fails or makes no progress. "A B" gives A and B,
        /// while "A, B" gives only A, because the comma is never consumed. The method always
        /// returns true; if an exception occurs while parsing, it is logged and the names found so
        /// far stay in result.
        /// </summary>
        public static bool TryParseNames(string input, out IEnumerable<TypeName> result) {
            List<TypeName> arguments = new List<TypeName>();
            result = arguments;
            try {
                int index = 0;
                int start = 0;
                TypeName argument = null;
                while(TryParseCore(input, ref index, out argument) && index > start) {
                    arguments.Add(argument);
                    start = index;
                }
            }
            catch(Exception ex) {
                Log.SendException(ex);
            }
            return true;
        }
        /// <summary>
        /// Appends a backtick and the argument count when there are type arguments, so
        /// "List&lt;int&gt;" gives "List`1" and "Dictionary&lt;string, int&gt;" gives
        /// "Dictionary`2". Nested arguments are not included.
        /// </summary>
        public string GetMetaDataName() {
            StringBuilder sb = new StringBuilder();
            sb.Append(Name);
            if(typeArguments.Count > 0) {
                sb.Append('`');
                sb.Append(typeArguments.Count.ToString());
            }
            return sb.ToString();
        }
    }
}
