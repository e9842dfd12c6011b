using System;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using FENLEVEL.DORVIVIO.Framework.Logging;

namespace FENLEVEL.DORVIVIO.DeveloperTool.Utilities
{
    /// <summary>
    /// Folding strategy that creates foldings between matching opening and closing braces.
    /// </summary>
    public class BraceFoldingStrategy : AbstractFoldingStrategy
    {
        /// <summary>
        /// Sets up the default OpeningBrace variable to the left brace "{" and ClosingBrace to the right brace "}"
        /// </summary> 
        public BraceFoldingStrategy()
        {
            OpeningBrace = '{';
            ClosingBrace = '}';
        }

        /// <summary>
        /// Returns the opening brace char of the set OpeningBrace
        /// </summary>
        public char OpeningBrace { get; set; }
        /// <summary>
        /// Returns the closing brace char of the set ClosingBrace
        /// </summary>
        public char ClosingBrace { get; set; }

        /// <summary>
        /// Return the list of foldings for a new text document
        /// </summary>
        /// <param name="document">Text document to apply foldings to</param>
        /// <param name="firstErrorOffset">The integer holder for the first error offset</param>
        /// <returns>List of foldings</returns>
        public override IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            // -1 means no error is reported, including for unmatched braces.
            firstErrorOffset = -1;

            return CreateNewFoldings(document as ITextSource);
        }

        /// <summary>
        /// Return the list of foldings for a new text document
        /// </summary>
        /// <param name="document">Text document to apply foldings to</param>
        /// <returns>List of foldings</returns>
        public IEnumerable<NewFolding> CreateNewFoldings(ITextSource document)
        {
            List<NewFolding> foldings = new List<NewFolding>();

            Stack<int> startOffsets = new Stack<int>();
            int lineStart = 0;
            // Read once, so the whole scan uses a single pair even if the properties change.
            char openingBrace = OpeningBrace;
            char closingBrace = ClosingBrace;

            // Go through the document character by character.
            for (int i = 0; i < document.TextLength; i++)
            {
                char c = document.GetCharAt(i);

                // If we are on OpeningBrace (left brace "{"), push it onto the stack
                if (c == openingBrace)
                {
                    // The stack pairs each closing brace with the most recent unmatched opening
                    // brace, so the innermost blocks close first.
                    startOffsets.Push(i);
                }

                // If we are on ClosingBrace (right brace "}") and there is an 
                //  OpeningBrace on the stack, fold the section.
                else if (c == closingBrace && startOffsets.Count > 0)
                {
                    // Pop the index of the OpeningBrace.
                    int startOffset = startOffsets.Pop();

                    // Only fold if the OpeningBrace is on a separate line to the ClosingBrace.
                    if (startOffset < lineStart)
                    {
                        // The end offset is i + 1, so the fold includes the closing brace.
                        foldings.Add(new NewFolding(startOffset, i + 1));
                    }
                }

                // Else if were on a line break of "\n" or "\r", update the lineStart, so
                //  we can check that the OpeningBrace and ClosingBrace are on seperate lines.
                else if (c == '\n' || c == '\r')
                {
                    // For "\r\n", this runs twice and ends just after the "\n".
                    lineStart = i + 1;
                }
            }

            // Sort the foldings.
            foldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));

            return foldings;
        }
    }
}
