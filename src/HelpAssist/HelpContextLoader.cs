/*
 * Copies a Visual Studio ContextAttributes collection into a HelpContext. Load refreshes the
 * collection, copies its high-priority attributes first and the regular ones after, so
 * HelpContext's first-match name lookup prefers high-priority values when a name repeats. A null
 * collection yields an empty context. An exception during copying is logged, and the partly filled
 * context is still returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.VisualStudio.TextManager.Interop;
using EnvDTE;
using EnvDTE80;
using DevExpress.Diagnostics;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
namespace DevExpress.HelpAssist {
    class HelpContextLoader {
        static HelpContextAttribute LoadAttribute(ContextAttribute contextAttribute) {
            if(contextAttribute == null)
                return null;
            List<string> values = new List<string>();
            // Every value is cast to string, so a non-string element throws, and Load catches
            // that.
            foreach(string value in (ICollection)contextAttribute.Values) {
                values.Add(value);
            }
            HelpContextAttribute attribute = new HelpContextAttribute();
            attribute.Name = contextAttribute.Name;
            attribute.AddValues(values);
            return attribute;
        }
        /// <summary>
        /// Returns null for a null collection and skips elements that convert to null.
        /// </summary>
        static IEnumerable<HelpContextAttribute> LoadAttributes(ContextAttributes contextAttributes) {
            if(contextAttributes == null)
                return null;
            List<HelpContextAttribute> attributes = new List<HelpContextAttribute>();
            foreach(ContextAttribute contextAttribute in contextAttributes) {
                HelpContextAttribute attribute = LoadAttribute(contextAttribute);
                if(attribute != null)
                    attributes.Add(attribute);
            }
            return attributes;
        }
        static void LoadAttributes(HelpContext context, ContextAttributes contextAttributes) {
            if(context == null || contextAttributes == null)
                return;
            IEnumerable<HelpContextAttribute> attributes= LoadAttributes(contextAttributes);
            context.AddAttributes(attributes);
        }
        public static HelpContext Load(ContextAttributes contextAttributes) {
            HelpContext context = new HelpContext();
            if(contextAttributes == null)
                return context;
            // Both this collection and its high-priority subset are refreshed before they are
            // read.
            contextAttributes.Refresh();
            try {
                var highPriorityAttributes = contextAttributes.HighPriorityAttributes;
                if(highPriorityAttributes != null) {
                    highPriorityAttributes.Refresh();
                    LoadAttributes(context, highPriorityAttributes);
                }
                // Regular attributes are appended after the high-priority ones. A name present in
                // both ends up twice, and the high-priority copy is found first.
                LoadAttributes(context, contextAttributes);
                
            }
            catch(Exception ex) {
               Log.SendException(ex);
            }
            return context;
        }
    }
}
