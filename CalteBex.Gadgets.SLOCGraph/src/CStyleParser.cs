/*
 * Counts the lines of a C-style source file and reports them to listeners as runs of code, runs of
 * blank or punctuation-only lines, and runs of comments. Parse reads the file line by line and
 * classifies each line with the shared regexes from Parser. Each time the class of line changes,
 * it fires the end event for the run just finished, with that run's length. After the last line it
 * fires the event for the run the file ended in, then fires FireEndFile with the total line count,
 * or -1 if reading failed.
 */
using System;
using System.IO;

using CalteBex.Logging;

namespace CalteBex.Gadgets.SLOCGraph
{
    class CStyleParser : Parser
    {  
        #region Parser Overrides
        public override void Parse()
        {
            int numTotal = 0;
            FileStream fileStream = null;
            StreamReader reader = null;

            try
            {
                fileStream = new FileStream(this.FilePath, FileMode.Open, FileAccess.Read);
                reader = new StreamReader(fileStream);

                string srLine;
                // Lines seen since the last change of state. The count is reset to 0 on the line
                // that opens a new run, so that line is left out, but the line that closes the run
                // is counted instead; the two cancel and give the run's true length. Example:
                // code, code, blank yields EndCode(2), then the increment after the loop yields
                // EndWhitespace(1).
                int numLines = 0;
                ParseState state = ParseState.NewBlock;

                //   if the file is empty, return all zeroes...
                while ((srLine = reader.ReadLine()) != null)
                {
                    numTotal++;
                    numLines++;

                    if (state == ParseState.InMLComment)
                    {
                        if (EndMLCommentRE.IsMatch(srLine))
                        {
                            FireEndComment(numLines + 1);
                            state = ParseState.NewBlock;
                            numLines = 0;
                        }
                    }
                    else
                    {
                        ParseState newState = ParseState.NewBlock;

                        // The whitespace test runs first, so a line holding only whitespace,
                        // braces or semicolons never counts as a comment or as code.
                        if (WhitespaceRE.IsMatch(srLine))
                        {
                            newState = ParseState.InWhitespace;
                        }
                        else if(StartMLCommentRE.IsMatch(srLine))
                        {
                            if (EndMLCommentRE.IsMatch(srLine))
                            {
                                newState = ParseState.InSLComment;
                            }
                            else
                            {
                                newState = ParseState.InMLComment;
                            }
                        }
                        else if (SingleLineCommentRE.IsMatch(srLine))
                        {
                            newState = ParseState.InSLComment;
                        }
                        else
                        {
                            newState = ParseState.InCode;
                        }

                        if (newState != state)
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
                                case ParseState.InMLComment:
                                    this.FireEndComment(numLines);
                                    break;
                            }

                            state = newState;
                            numLines = 0;
                        }
                    }
                }

                // File would have ended while we were in a multiLine comment or not
                // finalize stats..
                numLines++;

                switch (state) // save off the state we were in when doc was closed
                {
                    case ParseState.InCode:                    
                        this.FireEndCode(numLines);
                        break;

                    case ParseState.InWhitespace:  
                        this.FireEndWhitespace(numLines);
                        break;

                    case ParseState.InSLComment:
                    case ParseState.InMLComment:
                        this.FireEndComment(numLines);
                        break;
                }
            }
            catch (Exception ex)
            {
                SELogging.HandleException(SEExceptionPolicy.ExpectedException, ex);
                SELogging.Write(string.Format("Could not parse {0}", this.FilePath), SELoggingPriority.Failure);
                // -1 tells OnEndFile listeners the file could not be read, as distinct from the 0
                // an empty file reports.
                numTotal = -1;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                
                if (fileStream != null)
                    fileStream.Close();

                this.FireEndFile(numTotal);  
            }        
        }
        #endregion
    }
}
