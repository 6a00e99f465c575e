/*
 * Holds an ordered list of named attributes, each carrying a list of string values, and answers
 * lookups of an attribute by name and of a value by position. Name lookups ignore case and return
 * the first match, so when two attributes share a name the one added first wins. The keyword
 * helpers read positions of the attribute named "Keyword".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TextManager.Interop;
using EnvDTE;
using EnvDTE80;
namespace DevExpress.HelpAssist {
    public class HelpContext {
        const string StrKeyword = "Keyword";
        private List<HelpContextAttribute> attributes = new List<HelpContextAttribute>();
        public void AddAttribute(HelpContextAttribute attribute) {
            if(attribute == null)
                return;
            this.attributes.Add(attribute);
        }

        public void AddAttributes(IEnumerable<HelpContextAttribute> attributes) {
            if(attributes == null)
                return;
            this.attributes.AddRange(attributes);
        }
        public HelpContextAttribute GetAttribute(string name) {
            // Returns the first attribute whose name matches ignoring case, or null.
            return attributes.Find(x => string.Compare(x.Name, name, ignoreCase: true) == 0);
        }
        /// <summary>
        /// Returns null for a missing attribute or an index outside the values: with two values,
        /// index 2 or -1 gives null.
        /// </summary>
        public string GetAttributeValue(string name, int valueIndex) {
            HelpContextAttribute attribute = GetAttribute(name);
            if(attribute == null || attribute.Values == null)
                return null;
            if(valueIndex < 0)
                return null;
            if(valueIndex >= attribute.Values.Count())
                return null;
            return attribute.Values.ElementAt(valueIndex);
        }

        public bool KeywordValueEquals(int index, string value) {
            string keyword = GetAttributeValue(StrKeyword, index);
            if(keyword == null)
                return false;
            // This is a case-sensitive, culture-aware comparison, and a missing value at that
            // index counts as not equal.
            return string.Compare(keyword, value, false) == 0;
        }

        public bool KeywordValueStartsWith(int index, string value) {
            string keyword = GetAttributeValue(StrKeyword, index);
            if(keyword == null)
                return false;
            // A null value makes StartsWith throw ArgumentNullException.
            return keyword.StartsWith(value);
        }

        public IEnumerable<HelpContextAttribute> Attributes {
            get { return attributes; }
        }
    }

    public class HelpContextAttribute {
        List<string> values = new List<string>();
        public HelpContextAttribute() {
        }
        public void AddValues(IEnumerable<string> values) {
            this.values.AddRange(values);
        }

        public string Name { get; set; }
        public IEnumerable<string> Values {
            get { return values; }
        }
    }
}
