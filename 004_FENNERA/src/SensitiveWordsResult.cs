/*
 * Result of a sensitive-word check: the content with replacements applied, plus the words found.
 */
using System.Linq;

namespace FENNERA {
    public class SensitiveWordsResult {
        public string replacedContent;
        public string[] sensitiveWords;
        /// <summary>
        /// True when no words were reported, whether the array is null or empty.
        /// </summary>
        public bool IsThrough {
            get {
                return sensitiveWords == null || sensitiveWords.Count () == 0;
            }
        }

        public SensitiveWordsResult (string replacedContent, string[] sensitiveWords = null) {
            this.replacedContent = replacedContent;
            this.sensitiveWords = sensitiveWords;
        }
    }
}
