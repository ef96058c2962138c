/*
 * Counts the lines of a VB source file as runs of code, blank lines and apostrophe comments,
 * reporting each finished run through the base class's end events and then the file total through
 * FireEndFile. It follows the same run-length scheme as the C-style parser but has no multi-line
 * comment state, so every line is classified on its own.
 */
using System;
using System.IO;

using CalteBex.Logging;

namespace CalteBex.Gadgets.SLOCGraph
{
    class VBStyleParser : Parser
    {
        #region Parser Overrides
        public override void Parse()
        {
            int numTotal = 0;

            try
            {
                using (StreamReader reader = new StreamReader(this.FilePath))
                {
                    string srLine;
                    int numLines = 0;
                    ParseState state = ParseState.NewBlock;

                    while ((srLine = reader.ReadLine()) != null)
                    {
                        numTotal++;
                        numLines++;

                        ParseState newState = ParseState.NewBlock;

                        // The comment test runs before the whitespace test: a line whose first
                        // non-blank character is an apostrophe counts as a comment, while a line
                        // of only whitespace, braces or semicolons counts as whitespace.
                        if (VBLineCommentRE.IsMatch(srLine))
                        {
                            newState = ParseState.InSLComment;
                        }
                        else if (WhitespaceRE.IsMatch(srLine))
                        {
                            newState = ParseState.InWhitespace;
                        }
                        else
                        {
                            newState = ParseState.InCode;
                        }

                        // The line that changes state is counted toward the run being closed while
                        // the new run restarts from 0, and the increment after the loop makes up
                        // the difference. Example: code, comment, comment gives EndCode(1), then
                        // EndComment(2) at the end.
                        if (state != newState)
                        {
                            ParseState oldState = state;

                            switch (oldState)
                            {
                                case ParseState.InCode:
                                    this.FireEndCode(numLines);
                                    break;

                                case ParseState.InWhitespace:
                                    this.FireEndWhitespace(numLines);
                                    break;

                                case ParseState.InSLComment:
                                    this.FireEndComment(numLines);
                                    break;
                            }

                            state = newState;
                            numLines = 0;
                        }
                    }

                    // finalize stats for the block the file ended in
                    numLines++;

                    switch (state)
                    {
                        case ParseState.InCode:
                            this.FireEndCode(numLines);
                            break;

                        case ParseState.InWhitespace:
                            this.FireEndWhitespace(numLines);
                            break;

                        case ParseState.InSLComment:
                            this.FireEndComment(numLines);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                SELogging.HandleException(SEExceptionPolicy.ExpectedException, ex);
                SELogging.Write(string.Format("Could not parse {0}", this.FilePath), SELoggingPriority.Failure);
                // -1 tells OnEndFile listeners the file could not be read; the finally block still
                // fires it, and by then the using block has closed the reader.
                numTotal = -1;
            }
            finally
            {
                this.FireEndFile(numTotal);
            }
        }
        #endregion
    }
}
