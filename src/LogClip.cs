/*
 * Describes a run of log lines by first line and an optional count, and cuts that run out of the
 * log text using an array of line start offsets. A clip without a count is unfinished: LineCount
 * throws, and so does Clip, which reads it first.
 */
using System;
using Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer.Properties;

namespace Ralbevio.AppLife.Update.MakeUpdate.UI.UpdateLogViewer
{
    internal struct LogClip
    {
        private int mFirstLine;
        private int? mLineCount;


        public LogClip(int firstLine)
            : this(firstLine, null)
        {
        }

        public LogClip(int firstLine, int lineCount)
            : this(firstLine, (int?)lineCount)
        {
        }


        private LogClip(int firstLine, int? lineCount)
        {
            mFirstLine = firstLine;
            mLineCount = lineCount;
        }


        public int FirstLine
        {
            get { return mFirstLine; }
        }

        public int LineCount
        {
            get
            {
                if (!mLineCount.HasValue)
                    throw new InvalidOperationException(Resources.InvalidOperationException_UnfinishedClip);

                return mLineCount.Value;
            }
        }

        public bool IsFinished
        {
            get { return mLineCount.HasValue; }
        }


        public string Clip(string logText, int[] lineIndexes, bool includeDateTimes)
        {
            // Reading LineCount here makes an unfinished clip throw before any offsets are used.
            if (LineCount == 0)
                return string.Empty;
            else
            {
                int lastLine = mFirstLine + mLineCount.Value - 1;
                // Both ends must fall inside the index array; otherwise the result is an empty
                // string rather than an exception.
                if (mFirstLine >= 0 && mFirstLine < lineIndexes.Length && lastLine >= 0 && lastLine < lineIndexes.Length)
                {
                    int clipFrom = lineIndexes[mFirstLine];
                    int clipLength;

                    // The last log line has no following start offset, so it runs to the end of
                    // the text; any other line ends where the next line starts.
                    if (lastLine == lineIndexes.Length - 1)
                        clipLength = logText.Length - clipFrom;
                    else
                        clipLength = lineIndexes[lastLine + 1] - clipFrom;

                    // When dates are excluded, the same span is handed to
                    // LoggedUpdate.GetLinesWithoutDates instead of being returned as is.
                    if (includeDateTimes)
                        return logText.Substring(clipFrom, clipLength);
                    else
                        return LoggedUpdate.GetLinesWithoutDates(logText, clipFrom, clipLength);
                }
                else
                    return string.Empty;
            }
        }
    }
}
