/*
 * Tag handlers for a streaming HTML pass that splits a chapter document into head, body tag, body
 * and trailing text, each held in a StringBuilder on the shared IProcessState. Each handler
 * validates its arguments and updates flags such as InBodyContent, InTitleTag or InSvgTag. A
 * handler may write the chunk itself, and most end by calling the DefaultTagOpenHandler or
 * DefaultTagCloseHandler delegate held on the state. Image, list, table-row and kept empty div
 * elements get an fp attribute with their source offset, counted in ChunkFilePositionCount and
 * TotalFilePositionCount. HandleDefaultTagOpen and HandleDefaultTagClose keep TagsOpenedInBody as
 * a stack of unclosed body tags and record ChunkEndFileOffset. The handlers change the state
 * object they receive rather than copying it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Majestic12;

namespace Ralmetra.Core.Epub.Reader.Extensions
{
    public static class ProcessStateExtensions
    {
        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleATagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            // Only validates and hands the chunk unchanged to DefaultTagOpenHandler.
            ValidateArguments(processState, currChunk, args);

            var processed = processState.DefaultTagOpenHandler(processState, currChunk, args);

            return processed;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleBodyTagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            // Example: a body tag at offset 300 with length 20 gives ChunkStartFileOffset 321, one
            // past the offset where the tag ends.
            processState.ChunkStartFileOffset = currChunk.iChunkOffset + currChunk.iChunkLength + 1;

            processState.InBodyContent = true;
            // A fresh stack here, and again when the body closes, keeps TagsOpenedInBody limited
            // to tags opened inside this body.
            processState.TagsOpenedInBody = new List<(string, string)>();

            // The body tag goes to BodyTag rather than BodyContent. No default handler is called,
            // so the body tag is neither pushed on the stack nor moves ChunkEndFileOffset.
            processState.BodyTag.Append(currChunk.GenerateHTML());

            processState.RawCopyCurrentChunk = false;

            return processState;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleDivTagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            if (currChunk.IsInstantCloseTag())
            {
                // A self-closing div is written into BodyContent as an explicit open and close
                // pair and skips the div tracking below.
                processState = processState.ProcessAndStoreInstantCloseTag(currChunk, processState.BodyContent);
                var processed = processState.DefaultTagOpenHandler(processState, currChunk, args);
                
                return processed;
            }

            // These fields describe only the most recently opened div. A nested open overwrites
            // them, and HandleDivTagClose sets DivOpen to null, so when an outer div closes after
            // an inner one, DivOpen is null and the empty-div branch is skipped.
            processState.DivTextCount = 0;
            processState.DivOpenPosition = currChunk.iChunkOffset;
            processState.DivOpen = currChunk.oHTML;
            // DivOpenInText marks where BodyContent stood when this div opened; HandleDivTagClose
            // cuts an empty div back to this length.
            processState.DivOpenInText = processState.BodyContent.Length;

            // DivNestLevel counts every div that is not self-closing, hidden or not, and
            // HandleDivTagClose decrements it.
            processState.DivNestLevel++;

            //find the div which is invisible. We do not remove it
            string style = currChunk.GetParamValue("style");

            if (!string.IsNullOrEmpty(style))
            {
                // The pattern needs display, then a colon, then none with no further colon
                // between, ignoring case: display:none and Display : NONE match, while
                // display:block does not. A new Regex is built for each styled div.
                if (new Regex("display[^:]*:[^:]*none", RegexOptions.IgnoreCase).IsMatch(style))
                {
                    processState.DivInvisible = true;
                    // DivInvisibleNestLevel stores the level of the hidden div, so
                    // HandleDivTagClose can tell when that div closes rather than a div nested
                    // inside it.
                    processState.DivInvisibleNestLevel = processState.DivNestLevel;
                    processState.RawCopyCurrentChunk = false;
                }
            }

            var processedDivTagOpen = processState.DefaultTagOpenHandler(processState, currChunk, args);

            return processedDivTagOpen;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleHTagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            if (!currChunk.IsInstantCloseTag())
            {
                return processState.DefaultTagOpenHandler(processState, currChunk, args);
            }

            // A self-closing chunk is written into BodyContent as an open and close pair. Unlike
            // the div case, the default open handler is not called, so ChunkEndFileOffset keeps
            // its earlier value.
            processState = processState.ProcessAndStoreInstantCloseTag(currChunk, processState.BodyContent);
            
            return processState;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleHtmlTagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);
            // The html tag starts the HtmlAndHeadContent text. The same builder later receives
            // link tags, self-closing scripts and the closing head tag.
            currChunk.GenerateHTML(processState.HtmlAndHeadContent);
            processState.RawCopyCurrentChunk = false;

            return processState.DefaultTagOpenHandler(processState, currChunk, args);
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleImageTagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            string src = currChunk.GetParamValue("src");

            if (!string.IsNullOrWhiteSpace(src))
            {
                // Example: src images/a.png becomes images/a.png?timestamp= followed by the
                // current tick count, so the written URL differs on each pass. An empty or blank
                // src is left as it is.
                currChunk.UpdateParam("src", $"{src}?timestamp={DateTimeOffset.Now.Ticks}");
            }

            // AddFilePositionAttribute writes the image with its fp attribute into BodyContent,
            // and the two counters then count it as one position.
            processState = processState.AddFilePositionAttribute(currChunk);
            // ChunkFilePositionCount is reset when the body closes, while none of these handlers
            // resets TotalFilePositionCount.
            processState.ChunkFilePositionCount++;
            processState.TotalFilePositionCount++;

            var processed = processState.DefaultTagOpenHandler(processState, currChunk, args);

            return processed;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleListTagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);
            // List items are positioned the same way as images: an fp attribute, a write into
            // BodyContent, and one more in each counter.
            processState = processState.AddFilePositionAttribute(currChunk);
            
            processState.ChunkFilePositionCount++;
            processState.TotalFilePositionCount++;

            var processed = processState.DefaultTagOpenHandler(processState, currChunk, args);

            return processed;
        }

        /// <summary>
        /// Immutable pure function - defaultTagOpenHandler is used, TagCloseHandler is default
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleLinkTagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            string href = currChunk.GetParamValue("href");

            if (!string.IsNullOrWhiteSpace(href))
            {
                // The href gets the same tick-count suffix as an image src.
                currChunk.UpdateParam("href", $"{href}?timestamp={DateTimeOffset.Now.Ticks}");

                //Here Link chunk appended to HtmlAndHeadContent.
                currChunk.GenerateHTML(processState.HtmlAndHeadContent);
                // A link with a usable href is written to HtmlAndHeadContent wherever it appears,
                // even inside the body. A link without one keeps its RawCopyCurrentChunk value.
                processState.RawCopyCurrentChunk = false;
            }

            var processed = processState.DefaultTagOpenHandler(processState, currChunk, args);

            return processed;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleMetaTagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            string name = currChunk.GetParamValue("name");

            // Only a self-closing meta whose name is exactly viewport, compared case-sensitively,
            // has RawCopyCurrentChunk cleared. No meta tag reaches the default open handler, so
            // none moves ChunkEndFileOffset.
            if (!string.IsNullOrEmpty(name) && name == "viewport" && currChunk.IsInstantCloseTag())
            {
                processState.RawCopyCurrentChunk = false;
            }
            
            return processState;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleScriptTagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            if (currChunk.IsInstantCloseTag())
            {
                // Example: a self-closing script with one parameter src=a.js is written to
                // HtmlAndHeadContent as <script src='a.js'></script>. Other scripts only pass
                // through the default handler.
                processState = processState.ProcessAndStoreInstantCloseTag(currChunk, processState.HtmlAndHeadContent);
            }

            var processed = processState.DefaultTagOpenHandler(processState, currChunk, args);

            return processed;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleSvgTagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            // InSvgTag is a flag, not a counter: when a nested svg closes first, it clears the
            // flag while the outer svg is still open.
            processState.InSvgTag = true;
            
            var processed = processState.DefaultTagOpenHandler(processState, currChunk, args);

            return processed;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleTitleTagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            // Title text is tracked through InTitleTag. With no default handler call, the title
            // tag never enters TagsOpenedInBody.
            processState.InTitleTag = true;
            processState.RawCopyCurrentChunk = false;

            return processState;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleTrTagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            // A self-closing row is returned unchanged: no fp attribute, no count, and
            // RawCopyCurrentChunk is not touched.
            if (currChunk.IsInstantCloseTag())
            {
                return processState;
            }

            processState = processState.AddFilePositionAttribute(currChunk);
            processState.ChunkFilePositionCount++;
            processState.TotalFilePositionCount++;

            var processed = processState.DefaultTagOpenHandler(processState, currChunk, args);

            return processed;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">OpenTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleDefaultTagOpen(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            if (!currChunk.IsInstantCloseTag() && processState.InBodyContent)
            {
                // Only tags inside the body that are not self-closing are pushed, as pairs of tag
                // name and raw HTML. The null-conditional skips the push when no stack exists.
                processState.TagsOpenedInBody?.Add((currChunk.sTag, currChunk.oHTML));
            }

            // ChunkEndFileOffset is set one past the end of this chunk: offset 500 and length 12
            // give 512.
            processState.ChunkEndFileOffset = currChunk.iChunkOffset + currChunk.iChunkLength;
            
            return processState;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">CloseTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleBodyTagClose(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            // ChapterWordCount takes the number of fp positions counted in this body, and the
            // chunk counter then restarts at zero.
            processState.ChapterWordCount = processState.ChunkFilePositionCount;
            processState.ChunkFilePositionCount = 0;

            processState.ChunkStartFileOffset = currChunk.iChunkOffset + currChunk.iChunkLength + 1;

            // After the body, AppendToProperStringBuilder sends raw chunks to HtmlCloseTags unless
            // InHtmlAndHeadTags is set.
            processState.InBodyContent = false;
            processState.TagsOpenedInBody = new List<(string, string)>();

            return processState;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">CloseTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleDivTagClose(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);
            
            // Only a visible div whose DivTextCount is still zero is handled as empty.
            if (!processState.DivInvisible && processState.DivTextCount == 0)
            {
                if (processState.DivOpen != null)
                {
                    // Everything BodyContent gained since the div opened is cut off. The open tag
                    // is added back below only if the div is kept.
                    processState.BodyContent.Remove(processState.DivOpenInText, processState.BodyContent.Length - processState.DivOpenInText);

                    // spacesOnly is true when nothing was added since the previous kept empty div,
                    // or when the gap is at most 10 characters and all whitespace. A gap longer
                    // than 10 characters counts as content even if it is blank.
                    bool spacesOnly = processState.BodyContent.Length == processState.LastEmptyDivInText;
                    if (!spacesOnly && (processState.BodyContent.Length - processState.LastEmptyDivInText) <= 10)
                    {
                        spacesOnly = true;

                        for (int i = processState.LastEmptyDivInText; i < processState.BodyContent.Length; i++)
                        {
                            if (!Char.IsWhiteSpace(processState.BodyContent[i]))
                            {
                                spacesOnly = false;
                                break;
                            }
                        }
                    }

                    // The div is kept, with its fp attribute, when BodyContent is empty, when
                    // content separates it from the last kept empty div, or when its open tag text
                    // differs from that div's. So a run of identical empty divs separated only by
                    // whitespace is reduced to the first one.
                    if (processState.BodyContent.Length == 0 || !spacesOnly || processState.LastEmptyDivOpen != processState.DivOpen)
                    {
                        processState.TotalFilePositionCount++;
                        processState.ChunkFilePositionCount++;

                        processState.LastEmptyDivOpen = processState.DivOpen;
                        // Example: DivOpen <div class='gap'> at source offset 120 becomes <div
                        // class='gap' fp='120'>.
                        processState.DivOpen = processState.DivOpen.Replace(">", $" {"fp"}='{processState.DivOpenPosition}'>");

                        processState.BodyContent.Append(processState.DivOpen);
                        // LastEmptyDivInText counts the close chunk's length as though the close
                        // tag follows the open tag. If BodyContent is 200 long and </div> is 6
                        // characters, it becomes 206, so an identical empty div starting right
                        // after leaves a zero gap.
                        processState.LastEmptyDivInText = processState.BodyContent.Length + currChunk.oHTML.Length;
                    }
                    else
                    {
                        //NOTE: This looks like a fix to avoid sequences of empty html divs which looks like creating a long list of empty spaces.
                        processState.RawCopyCurrentChunk = false;

                        //following check is for such code. this will be process only if we have not generated FP attribute for empty spaces
                        //so that we can remove processState close tag to ignore empty spaces.

                        //<div>
                        //<div>
                        // invalid code
                        //</div>
                        //</div>

                        if (!currChunk.IsInstantCloseTag())
                        {
                            // The dropped div's own entry is popped from TagsOpenedInBody when it
                            // is on top, by the same matching rule HandleDefaultTagClose uses.
                            if (processState.InBodyContent && processState.TagsOpenedInBody != null && processState.TagsOpenedInBody.Any() && processState.TagsOpenedInBody.Last().Item1 == currChunk.sTag)
                            {
                                processState.TagsOpenedInBody.RemoveAt(processState.TagsOpenedInBody.Count - 1);
                            }
                        }
                    }
                }
            }
            //maintain div counters
            processState.DivOpenInText = processState.DivOpenPosition = 0;
            // Div tracking is cleared on every div close, whether or not the div was empty.
            processState.DivOpen = null;
            // DivInvisible stays set only while still inside the hidden div. If the hidden div is
            // at level 2, closing a level-3 div keeps it true (3 > 2), and closing the level-2 div
            // clears it. The check uses DivNestLevel before the decrement.
            processState.DivInvisible = processState.DivInvisible && processState.DivNestLevel > processState.DivInvisibleNestLevel;
            processState.DivNestLevel--;

            var processed = processState.DefaultTagCloseHandler(processState, currChunk, args);

            return processed;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">CloseTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleHeadTagClose(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            // The closing head tag ends the HtmlAndHeadContent text. Clearing InHtmlAndHeadTags
            // sends later raw chunks to BodyContent or HtmlCloseTags.
            processState.HtmlAndHeadContent.Append(currChunk.GenerateHTML());
            processState.InHtmlAndHeadTags = false;
            processState.RawCopyCurrentChunk = false;

            return processState;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">CloseTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleSvgTagClose(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            // The flag is cleared at any svg depth, then the usual close handling runs.
            processState.InSvgTag = false;
            
            var processed = processState.DefaultTagCloseHandler(processState, currChunk, args);

            return processed;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">CloseTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleTitleTagClose(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            // Title close clears the flag and, like the title open, skips the default close
            // handler.
            processState.InTitleTag = false;
            processState.RawCopyCurrentChunk = false;

            return processState;
        }

        /// <summary>
        /// Immutable pure function
        /// </summary>
        /// <param name="processState">CloseTag</param>
        /// <param name="currChunk"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static IProcessState HandleDefaultTagClose(this IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
            ValidateArguments(processState, currChunk, args);

            // A close tag pops the stack only when it matches the top entry, so a stray or
            // misnested close leaves TagsOpenedInBody unchanged. Example: with the stack [p,
            // span], a </p> pops nothing.
            if (!currChunk.IsInstantCloseTag() && processState.InBodyContent)
            {
                if ((processState.TagsOpenedInBody != null) &&
                        (processState.TagsOpenedInBody.Any()) &&
                        (processState.TagsOpenedInBody.Last().Item1 == currChunk.sTag))
                {
                    processState.TagsOpenedInBody.RemoveAt(processState.TagsOpenedInBody.Count - 1);
                }
            }

            processState.ChunkEndFileOffset = currChunk.iChunkOffset + currChunk.iChunkLength;

            return processState;
        }

        /// <summary>
        /// Throws ArgumentNullException
        /// </summary>
        private static void ValidateArguments(IProcessState processState, // 1
            HTMLchunk currChunk, // 2
            ProcessorArgs args // n...
            )
        {
            // The checks run in parameter order, so when several arguments are null the exception
            // names the first one.
            if (processState == null)
            {
                throw new ArgumentNullException(nameof(processState));
            }

            if (currChunk == null)
            {
                throw new ArgumentNullException(nameof(currChunk));
            }

            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }
        }

        /// <summary>
        /// Immutable function
        /// </summary>
        public static IProcessState ProcessAndStoreInstantCloseTag(this IProcessState processState, HTMLchunk currChunk, StringBuilder sb)
        {
            if (processState == null)
            {
                throw new ArgumentNullException(nameof(processState));
            }

            if (currChunk == null)
            {
                throw new ArgumentNullException(nameof(currChunk));
            }

            if (sb == null)
            {
                throw new ArgumentNullException(nameof(sb));
            }

            processState.RawCopyCurrentChunk = false;

            // Example: tag div with one parameter class=a produces <div class='a'></div> in the
            // given builder.
            sb.Append("<" + currChunk.sTag);
            for (int i = 0; i < currChunk.iParams; i++)
            {
                sb.Append(" " + currChunk.sParams[i] + "='" + currChunk.sValues[i] + "'");
            }

            sb.Append("></" + currChunk.sTag + ">");

            return processState;
        }

        /// <summary>
        /// Immutable function
        /// </summary>
        public static IProcessState AddFilePositionAttribute(this IProcessState processState, HTMLchunk currChunk)
        {
            if (processState == null)
            {
                throw new ArgumentNullException(nameof(processState));
            }

            if (currChunk == null)
            {
                throw new ArgumentNullException(nameof(currChunk));
            }

            // The fp value is the chunk's iChunkOffset, so a tag starting at 4321 gets fp='4321'.
            currChunk.AddParam("fp", currChunk.iChunkOffset.ToString());

            // The tag is written into BodyContent regardless of InBodyContent.
            currChunk.GenerateHTML(processState.BodyContent);
            
            //close empty div
            if (currChunk.oType == HTMLchunkType.OpenTag && currChunk.bEndClosure)
            {
                //add parsed now empty
                processState.BodyContent.Append("</" + currChunk.sTag + ">");
            }

            processState.RawCopyCurrentChunk = false;

            return processState;
        }

        /// <summary>
        /// Immutable function
        /// </summary>
        public static IProcessState AppendToProperStringBuilder(this IProcessState processState, HTMLchunk currChunk)
        {
            if (processState == null)
            {
                throw new ArgumentNullException(nameof(processState));
            }

            if (currChunk == null)
            {
                throw new ArgumentNullException(nameof(currChunk));
            }

            // InHtmlAndHeadTags is checked first, so a chunk flagged as both head and body goes to
            // HtmlAndHeadContent. A chunk in neither part goes to HtmlCloseTags.
            if (processState.InHtmlAndHeadTags)
            {
                processState.HtmlAndHeadContent.Append(currChunk.oHTML);
            }
            else if (processState.InBodyContent)
            {
                processState.BodyContent.Append(currChunk.oHTML);
            }
            else
            {
                processState.HtmlCloseTags.Append(currChunk.oHTML);
            }

            return processState;
        }
    }
}
