/*
 * Exposes host functions to ReoScript scripts by registering native function objects on a script
 * object, and keeps the per-run state those scripts read and write. Scripts read system and schema
 * values through InfoMap, input data through InputDataMap and constants through ConstantMap. They
 * push results into the schema's output data objects with Publish, and lookups of unknown names
 * raise ScriptError instead of throwing. Other functions read .doc/.docx/.pdf text and send that
 * text or chunked data through Http.AI_Get_Gemini_Response, and others query a URL, run programs,
 * look for files and send mail; AI and URL calls are recorded through IAccounting. The host calls
 * Reset with a script tag before a run, which clears the identification flag that Identify sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GemBox.Document;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;
using Newtonsoft.Json;
using unvell.ReoScript;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis;
using UglyToad.PdfPig.DocumentLayoutAnalysis.PageSegmenter;
using UglyToad.PdfPig.DocumentLayoutAnalysis.WordExtractor;
using static FENLEVEL.DORVIVIO.Framework.AnalysisControl;
using System.DirectoryServices.ActiveDirectory;
using System.Text;
using System.Net.Mail;
using System.Security.Principal;


namespace FENLEVEL.DORVIVIO.Framework
{
    /// <summary>
    /// Interface with metadata for validation and descriptions.
    /// </summary>
    public class ScriptInterface : ObjectValue
    {
        /// <summary>
        /// Used by OpenFDA, AI_Get_Report and AI_Read_File to record usage events; the
        /// constructor's license checks use the same object through its parameter.
        /// </summary>
        private IAccounting m_accounting;
        public ScriptInterface(IAccounting accounting)
        {
            m_accounting = accounting;

            // Both maps start empty for every instance and are filled by the host; GetInput and
            // GetConstant look tags up here and pass the values through GetValue.
            InputDataMap = new Dictionary<string, object>();
            ConstantMap = new Dictionary<string, object>();

            // Load system-wide values.
            lock (s_syncRoot)
            {
                // Runs under the static s_syncRoot lock and only builds InfoMap while it is still
                // null. Each entry pairs a resolver, called by GetInfo at lookup time, with a
                // description listed by InfoVariables.
                if (InfoMap == null)
                {
                    // Username, DateTime and ComputerName are evaluated on every GetInfo call, so
                    // DateTime gives the time of the call, not of construction.
                    InfoMap = new Dictionary<string, InfoVariableResolver>
                    {
                        { "Username", new InfoVariableResolver(new Func<string>(() => WindowsIdentity.GetCurrent()?.Name), "The username of the current user") },
                        { "DateTime", new InfoVariableResolver(new Func<string>(() => DateTime.Now.ToString()), "The current date/time") },
                        { "ComputerName", new InfoVariableResolver(new Func<string>(() => System.Windows.Forms.SystemInformation.ComputerName), "The computer name of this machine") }
                    };

                    // Stays "undefined" when the domain lookup throws; both catch branches only
                    // log, so construction continues on a machine outside a domain.
                    string domainName = "undefined";
                    // Add DomainName (if it exists)
                    try
                    {
                        // May throw exception if cannot connect to domain (user not logged in to domain).
                        domainName = Domain.GetCurrentDomain().Name;
                    }
                    catch (ActiveDirectoryObjectNotFoundException)
                    {
                        Log.Instance.WriteInfo(string.Format("Domain not found."));
                    }
                    catch (Exception)
                    {
                        Log.Instance.WriteInfo(string.Format("Domain or forest not found."));
                    }
                    // The lambda captures the local, so the domain name is fixed at construction,
                    // unlike the resolvers above.
                    InfoMap.Add("DomainName", new InfoVariableResolver(new Func<string>(() => domainName), "The domain name of this computer"));

                    // Reads DiagnosticTag from MainModel's current configuration each time it is
                    // resolved.
                    InfoMap.Add("Notices", new InfoVariableResolver(new Func<string>(() => MainModel.Instance.Schema.Configuration.DiagnosticTag), "The Notices field"));
                    // Every public property of ModelIdentityInfo becomes a key named after the
                    // property. Because Add throws on a duplicate key, a property named like an
                    // entry already added, such as Username, would make the constructor throw.
                    var properties = typeof(ModelIdentityInfo).GetProperties();
                    foreach (var property in properties)
                    {
                        var name = property.Name;
                        // The foreach variable is fresh per iteration, so each lambda reads its
                        // own property. The value is read from the schema configuration when
                        // resolved, and ToString on a null property value throws.
                        var resolver = new Func<string>(() => property.GetValue(MainModel.Instance.Schema.Configuration).ToString());
                        var descAttr = (DescriptionAttribute)Attribute.GetCustomAttribute(property, typeof(DescriptionAttribute));
                        // Properties without a DescriptionAttribute get an empty description.
                        var description = descAttr == null ? "" : descAttr.Description;
                        InfoMap.Add(name, new InfoVariableResolver(resolver, description));
                    }  
                    
                    // Both resolvers return an empty string here; nothing in this class replaces
                    // them.
                    InfoMap.Add("Filename", new InfoVariableResolver(new Func<string>(() => ""), "The name of the input path being identified"));
                    InfoMap.Add("Spreadsheet", new InfoVariableResolver(new Func<string>(() => ""), "The name of the spreadsheet tab being identified"));
                }
            }

            // Each registration maps a script-visible name to a lambda that casts the positional
            // arguments and forwards them to the method of the same name; functions with no result
            // return null to the script.
            this["Publish"] = new NativeFunctionObject("Publish", (ctx, owner, args) =>
            {
                Publish((string)args[0], args[1]);
                return null;
            });

            this["GetInfo"] = new NativeFunctionObject("GetInfo", (ctx, owner, args) =>
            {
                return GetInfo((string)args[0]);
            });

            this["GetInput"] = new NativeFunctionObject("GetInput", (ctx, owner, args) =>
            {
                return GetInput((string)args[0]);
            });

            this["GetConstant"] = new NativeFunctionObject("GetConstant", (ctx, owner, args) =>
            {
                return GetConstant((string)args[0]);
            });

            this["Identify"] = new NativeFunctionObject("Identify", (ctx, owner, args) =>
            {
                // Cast as bool, so the script must pass a boolean.
                Identify((bool)args[0]);
                return null;
            });

            this["Print"] = new NativeFunctionObject("Print", (ctx, owner, args) =>
            {
                Print(args[0]);
                return null;
            });

            this["OpenFDA"] = new NativeFunctionObject("OpenFDA", (ctx, owner, args) =>
            {
                return OpenFDA((string)args[0]);
            });

            this["AI_Get_Report"] = new NativeFunctionObject("AI_Get_Report", (ctx, owner, args) =>
            {
                // A null argument or a failed license check returns a one-item list holding the
                // error text instead of calling the method. Arguments are read in the order
                // preamble prompt, data, report prompt, words per prompt, max output tokens,
                // temperature, topP, topK.
                if (args.Contains(null)) return new List<string> { "ERROR: invalid arguments to AI_Get_Report()" };
                if (!accounting.CheckLicenseStatus()) return new List<string> { "ERROR: License error." };
                return AI_Get_Report((string)args[0], (string)args[1], (string)args[2], (int)args[3], (int)args[4], (double)args[5], (double)args[6], (double)args[7]);
            });

            this["App_Run"] = new NativeFunctionObject("App_Run", (ctx, owner, args) =>
            {
                // The null-argument guards in this and the following wrappers return an error
                // string to the script rather than throwing.
                if (args.Contains(null)) return "ERROR: invalid arguments to App_Run()";
                App_Run((string)args[0], (string)args[1]);
                return null;
            });

            this["Check_File"] = new NativeFunctionObject("Check_File", (ctx, owner, args) =>
            {
                if (args.Contains(null)) return "ERROR: invalid arguments to Check_File()";
                // The second argument must be a ReoScript Date object; its DateTime is compared
                // with file creation times.
                return Check_File((string)args[0], (unvell.ReoScript.DateObject)args[1]);
            });

            this["Send_Email"] = new NativeFunctionObject("Send_Email", (ctx, owner, args) =>
            {
                if (args.Contains(null)) return "ERROR: invalid arguments to Send_Email()";
                return Send_Email((string)args[0], (string)args[1], (string)args[2], (string)args[3]);
            });

            this["AI_Read_File"] = new NativeFunctionObject("AI_Read_File", (ctx, owner, args) =>
            {
                if (args.Contains(null)) return "ERROR: invalid arguments to AI_Read_File()";
                // License failure is reported as a plain string here, while AI_Get_Report reports
                // it inside a list.
                if (!accounting.CheckLicenseStatus()) return "ERROR: License error.";
                return AI_Read_File((string)args[0], (string)args[1], (int)args[2], (double)args[3], (double)args[4], (double)args[5]);
            });

            this["Read_File"] = new NativeFunctionObject("Read_File", (ctx, owner, args) =>
            {
                if (args.Contains(null)) return "ERROR: invalid arguments to Read_File()";
                return Read_File((string)args[0]);
            });

            this["EditConfig"] = new NativeFunctionObject("EditConfig", (ctx, owner, args) =>
            {
                // Only the argument count is checked; a null argument makes EditConfig test the
                // bare base directory, which File.Exists reports as false, so the result is "no
                // such source".
                if (args.Length != 1) return new List<string> { "ERROR: invalid arguments to EditConfig()" };
                return EditConfig((string)args[0]);
            });

        }

        /// <summary>
        /// This method connects to url provided and returns result as json parsed szstring
        ///</summary>
        [ScriptInterfaceMethod(
            types: new ScriptType[] { ScriptType.DataProcessing },
            Description = "connects to web url provided and returns result"
            )]
        public object OpenFDA(string url)
        {
            string x;
            // The raw response is kept so it can be returned when deserialization yields null.
            x = Http.GetURL(url, true);
            // Deserialized to a dynamic object so the "results" member can be looked up by name.
            dynamic truth_res = Utf8Json.JsonSerializer.Deserialize<object>(x);
            // return if query is wrong or no results return originl
            int count=0;
            
            // Any failure here, such as a null result or a response with no "results" member,
            // leaves count at 0; the count is logged as the event detail either way. For a
            // response holding 25 results, the detail is "25".
            try { count = truth_res["results"].Count; } catch { }
            m_accounting.AddEvent(Accounting.Event.OpenFDA_Query, Convert.ToString(count));

            // When deserialization gives null the raw response text goes back to the script;
            // otherwise the parsed object does.
            if (truth_res == null) return x;
            
            return truth_res;
        }

        /// <summary>
        /// This method takes masterfile as a parameter and edits the json filecontent  
        ///</summary>
        [ScriptInterfaceMethod(
            types: new ScriptType[] { ScriptType.DataProcessing },
            Description = "Edit the config settings"
            )]
        public string EditConfig(string filename)
        {
            // The file name is appended directly to the application base directory, so it is
            // relative to that folder; a missing file returns "no such source" without opening the
            // window.
            string filepath = AppContext.BaseDirectory + filename;
            if (File.Exists(filepath))
            {

                // Each accepted line becomes one row of the settings window, holding a key, a
                // value and a comment.
                SettingsWindow form = new SettingsWindow(600, 500);

                using (FileStream fs = File.OpenRead(filepath))
                {
                    // Reads as UTF-8, detecting a byte order mark, with a 1024-byte buffer.
                    using (StreamReader reader = new StreamReader(fs, Encoding.UTF8, true, 1024))
                    {
                        // Read the file line by line

                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Lines are split on every colon. A line with no colon adds a key with
                            // empty value and comment; a line with exactly one colon is handled
                            // below; lines with two or more colons add nothing.
                            string[] array = line.Split(new char[]{':'});
                            if (array != null)
                            {
                                if (array.Length == 1) // no value
                                {
                                    form.Add(array[0], "", "");
                                }
                                if (array.Length == 2) // no comment
                                {
                                    var separator = new string[] { "//" };
                                    // The part after the colon is split on "//", dropping empty
                                    // pieces. For "Timeout: 30 // seconds" this gives key
                                    // "Timeout", value " 30 " and comment " seconds", spaces kept.
                                    // An empty part after the colon, or one with more than one
                                    // "//", adds no row.
                                    string[] value = array[1].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                    if (value.Length == 1) // no comment
                                        form.Add(array[0], array[1], "");
                                    else if (value.Length == 2)
                                        form.Add(array[0], value[0], value[1]);

                                }
                            }
                        }
                    }
                }
                // Show the form
                form.Show();

                // "ok" only means the file existed and the window was shown.
                return "ok";
            }
            else
            {
                return "no such source";
            }
        }

        /// <summary>
        /// This method connects to gemini runs preamble and report prompts recursively and returns result as string array.
        ///</summary>
        [ScriptInterfaceMethod(
            types: new ScriptType[] { ScriptType.DataProcessing },
            Description = "connects to gemini runs preamble and report prompts recursively and returns result as string array."
            )]
        public string[] AI_Get_Report(string preamblePrompt, string data, string reportPrompt, int wordsPerPrompt, int maxOutputTokens, double temperature, double topP, double topK)
        {
            // The depth counter starts at 0 and is passed by reference, so ReduceData counts each
            // level it descends and stops recursing at level 5.
            int recursive = 0;
            // Input data is cut into pieces at each "{{datachunk}}" marker.
            var results = ReduceData(ref recursive, preamblePrompt, reportPrompt, wordsPerPrompt, maxOutputTokens, temperature, topP, topK, data, datachunkDelims);
            // The event detail joins the data length in characters with the number of result
            // strings, for example "5000, 3".
            m_accounting.AddEvent(Accounting.Event.AI_DataQuery, string.Join(", ", data.Length, Convert.ToString(results.Count())));

            // The array holds each level's labeled aggregates in order, with the report response
            // appended after the aggregates of the level that produced it.
            return results.ToArray();
        }

        /// <summary>
        /// This method analyzes  directory
        ///</summary>
        private static int AI_Analyze_Directory(string dir, ref List<string> results, string prompt, int maxOutputTokens, double temperature, double topP, double topK)
        {
            // Counts .doc and .pdf files found here and in every subdirectory, including files
            // that yield no text.
            int numFilesProcessed = 0;
            // An exception anywhere in this directory, including one from reading or sending a
            // file, is written to the console and stops the rest of this directory and its
            // subdirectories; the count so far is still returned and results already added stay in
            // the list.
            try
            {
                // Get all .doc files in current folder then loop through them
                foreach (var file in Directory.GetFiles(dir, "*.doc"))
                {
                    numFilesProcessed++;
                    AI_Analyze_File(file, prompt, ref results, maxOutputTokens, temperature, topP, topK);
                }
                // Get all .pdf files in current folder then loop through them
                foreach (var file in Directory.GetFiles(dir, "*.pdf"))
                {
                    numFilesProcessed++;
                    AI_Analyze_File(file, prompt, ref results, maxOutputTokens, temperature, topP, topK);
                }

                // Recurse through all subdirectories
                foreach (var subdir in Directory.GetDirectories(dir))
                {
                    // Subdirectory counts add to this one, so the top-level call returns the total
                    // for the whole tree.
                    numFilesProcessed += AI_Analyze_Directory(subdir, ref results, prompt, maxOutputTokens, temperature, topP, topK);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return numFilesProcessed;
        }

        /// <summary>
        ///  This method Analyzes each file from the source directory 
        ///</summary>
        private static void AI_Analyze_File(string f, string prompt, ref List<string> results, int maxOutputTokens, double temperature, double topP, double topK)
        {
            // An empty extraction, which includes files whose extension ReadDocumentFile does not
            // handle, adds no result and makes no request.
            var doc = ReadDocumentFile(f);
            if (!string.IsNullOrEmpty(doc))
            {
                // Each result starts with the file path and a colon on its own line, followed by
                // the response to the prompt, ": " and the document text.
                string result = f + ":" + "\n" + Http.AI_Get_Gemini_Response(prompt + ": " + doc, temperature, topP, topK, maxOutputTokens); ;
                results.Add(result);
            }
        }

        /// <summary>
        ///  This method Reads PDF and Doc file and returns file content as string
        ///</summary>
        private static string ReadDocumentFile(string fileName)
        {
            List<string> v = new List<string>();
            // Extensions are matched case-sensitively, so a name ending in ".PDF" falls through
            // and yields an empty string.
            if (fileName.EndsWith(".doc") || fileName.EndsWith(".docx"))
            {

                DocumentModel document = DocumentModel.Load(fileName);
                // Splitting on line breaks with RemoveEmptyEntries drops blank lines; the kept
                // lines are rejoined with "\n" at the end.
                v.AddRange(document.Content.ToString().Split(new string[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
            }
            else if (fileName.EndsWith(".pdf"))
            {
                using (FileStream fs = File.OpenRead(fileName))
                using (var document = PdfDocument.Open(fs))
                {
                    foreach (var page in document.GetPages())
                    {
                        // PdfPig groups each page's letters into words and then into text blocks,
                        // and each block's lines are added in the order the segmenter returns
                        // them.
                        var words = NearestNeighbourWordExtractor.Instance.GetWords(page.Letters);
                        var blocks = DocstrumBoundingBoxes.Instance.GetBlocks(words);
                        foreach (var block in blocks)
                        {
                            v.AddRange(block.Text.Split(new string[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
                        } 
                    }
                }
            }
            // Returns an empty string when no lines were collected.
            return string.Join("\n",v);
        }

        /// <summary>
        /// This method will run the app or exe with parameter passed
        ///</summary>
        [ScriptInterfaceMethod(
            types: new ScriptType[] { ScriptType.DataProcessing },
            Description = "Runs the application specified by path."
            )]
        public void App_Run(string exe, string parm)
        {
            // Starts the process with parm as its command-line arguments and returns at once
            // without waiting for it or reporting its exit code.
            Process.Start(exe,parm);
        }

        /// <summary>
        /// This method will check if file exists with file name with given prefix and time
        ///</summary>
        [ScriptInterfaceMethod(
            types: new ScriptType[] { ScriptType.DataProcessing },
            Description = "Checks for file by name prefix and timestamp."
            )]
        public string Check_File(string filepath, unvell.ReoScript.DateObject dateTime)
        {
            // The last path segment is used as a name prefix: for "C:\out\report" the search is
            // for "report*" in "C:\out", without subfolders. Returns the first match, in the order
            // Directory.GetFiles gives, whose creation time is strictly later than the script's
            // date, or null if none is.
            string directoryName = Path.GetDirectoryName(filepath);
            string filePrefix = Path.GetFileName(filepath);
            // Get a list of all files in the directory
            string[] filesInDirectory = Directory.GetFiles(directoryName, filePrefix  + "*", SearchOption.TopDirectoryOnly);

            // Loop through the list of files and check their creation time
            foreach (string file in filesInDirectory)
            {
                // Check if the file was created after the specified DateTime
                if (File.GetCreationTime(file) > dateTime.DateTime)
                {

                    // Return the found file
                    return file;
                }
            }

            // No file found matching the criteria
            return null;
        }

        /// <summary>
        /// This method will send an email to from and to address with subject, body and attachment as parameters
        ///</summary>
        [ScriptInterfaceMethod(
             types: new ScriptType[] { ScriptType.DataProcessing },
             Description = "Sends an email according to specified parameters."
            )]
        public string Send_Email(string to, string subject, string body, string attachment)
        {
            // Any failure, such as a missing attachment file or a refused connection, is caught
            // and returned to the script as an error string containing the exception text.
            try
            {
                // Create a new SmtpClient instance
                SmtpClient client = new SmtpClient("smtp.gmail.com", 587); // SMTP server address and port

                // Set the email server credentials
                client.EnableSsl = true;
                // Default Windows credentials are turned off so the explicit network credential
                // below is used for the TLS session on port 587.
                client.UseDefaultCredentials = false;
                client.Credentials = new System.Net.NetworkCredential("reports@mailer.example", "<SMTP_PASSWORD>");

                string from = "reports@mailer.example";

                // Create a new mail message
                var mailMessage = new MailMessage(from, to);
                mailMessage.Subject = subject;
                mailMessage.Body = body;
                // An attachment path is required; Attachment reads the file from that path.
                mailMessage.Attachments.Add(new System.Net.Mail.Attachment(attachment));

                client.Send(mailMessage);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to send email. Error : " + ex);
                return "ERROR: unable to send email - " + ex;
            }
            // "Success" means the message was handed to the SMTP server without an exception.
            return "Success";
        }


        private static readonly int cTokensPerPrompt = 10000;
        /// <summary>
        /// Marker that separates caller-supplied data into pieces for the first ReduceData level.
        /// </summary>
        private static readonly string[] datachunkDelims = new string[] { "{{datachunk}}" };
        /// <summary>
        /// Word separators for GetTokens; line breaks and tabs are not among them.
        /// </summary>
        private static readonly char[] tokenDelims = new char[] { ' ', ',' };

        /// <summary>
        /// This method connects to gemini summarizes input (according to filepath and prompt provided) and returns result as a stinrg.
        ///</summary>
        [ScriptInterfaceMethod(
            types: new ScriptType[] { ScriptType.DataProcessing },
            Description = "connects to gemini summarizes input (according to filepath and prompt provided) and returns result as a stinrg."
        )]
        public string[] AI_Read_File(string filepath, string prompt, int maxOutputTokens, double temperature, double topP, double topK)
        {
            List<string> v = new List<string>();
            // Starts at 1 for the single-file case and is replaced by the tree count for a
            // directory; it stays 1 even when the file produced no result.
            int numFilesProcessed = 1;
            // Trailing carriage returns and line feeds are removed so a path ending in a line
            // break still resolves.
            string strippedFilePath = filepath.TrimEnd(new char[] { '\r', '\n' });

            // Check if the path represents a directory
            FileAttributes attributes = File.GetAttributes(strippedFilePath);
            // File.GetAttributes throws for a path that does not exist, so a missing path ends the
            // call with an exception before the accounting event is recorded.
            if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                // It's a directory
                numFilesProcessed = AI_Analyze_Directory(strippedFilePath, ref v, prompt, maxOutputTokens, temperature, topP, topK);
            }
            else
            {
                // It's a file
                if (File.Exists(strippedFilePath))
                {
                    AI_Analyze_File(strippedFilePath, prompt, ref v, maxOutputTokens, temperature, topP, topK);
                }
            }
            // The event detail is the file count and the result count, for example "4, 3" when one
            // of four files yields nothing.
            m_accounting.AddEvent(Accounting.Event.AI_FileQuery, string.Join(", ", numFilesProcessed.ToString(), Convert.ToString(v.Count())));

            // Each item is one file's labeled response; within a folder .doc files come before
            // .pdf files, and subfolders follow.
            return v.ToArray();
        }

        /// <summary>
        ///        This method reads a file and returns its content as a string.
        ///</summary>
        
        [ScriptInterfaceMethod(
            types: new ScriptType[] { ScriptType.DataProcessing },
            Description = "connects to gemini summarizes input (according to filepath and prompt provided) and returns result as a stinrg."
        )]
        public string Read_File(string filepath)
        {
            // A missing file returns a message string rather than throwing; an existing file with
            // an unhandled extension returns an empty string.
            if (File.Exists(filepath))
                return ReadDocumentFile(filepath);
            else 
                return "No file found: "+ filepath;
        }

        /// <summary>
        /// Counts words rather than model tokens: "a, b c" gives 3 and "a\nb" gives 1, since line
        /// breaks do not separate.
        /// </summary>
        private static int GetTokens(string data) 
        {
            // tokens are separated by spaces or commas
            string[] words_array = data.Split(tokenDelims, StringSplitOptions.RemoveEmptyEntries);
            return words_array.Length;
        }

        /// <summary>
        /// Groups data pieces into prompts, sending a prompt when its running word count passes
        /// wordsPerPrompt and at the last piece, and labels each response "{{{DataAggregate}}}
        /// level-number". If the joined responses are still at or above wordsPerPrompt words below
        /// depth 5, they are reduced again by splitting on that label; otherwise reportPrompt is
        /// sent with them and the answer appended.
        /// </summary>
        private static List<string> ReduceData(ref int recursive, string preamblePrompt, string reportPrompt, int wordsPerPrompt, int maxOutputTokens, double temperature, double topP, double topK, string data, string[] dataDelim)
        {
            recursive = recursive + 1;
            List<string> dataResults = new List<string>();
            // With wordsPerPrompt 100 and three 60-word pieces: after piece 2 the count is 120, so
            // pieces 1 and 2 go out as prompt 1-1 and the count resets; piece 3 is the last, so it
            // goes out alone as 1-2 at 60 words.
            string[] datachunk = data.Split(dataDelim, StringSplitOptions.RemoveEmptyEntries);
            string prompt = preamblePrompt + ": ";
            // prompt_number numbers the requests within this level, datachunk_number numbers the
            // pieces shown in a first-level prompt, and tokens counts the words of the prompt
            // being built.
            int prompt_number = 0;
            int datachunk_number = 0;
            int totalChunks = 0;
            int tokens = 0;
            foreach (string chunk in datachunk)
            {
                // totalChunks counts blank pieces too, so it can be compared with datachunk.Length
                // to find the last piece.
                totalChunks++;

                if (string.IsNullOrWhiteSpace(chunk))
                {
                    continue;
                }

                // Only the piece's words are counted, not the preamble.
                tokens += GetTokens(chunk);

                // prepare next prompt
                if (recursive == 1)
                {
                    // add next datachunk near end for easier readability during debug
                    prompt += "\n{{{DataIndex}}} " + (++datachunk_number) + ":\n" + chunk;
                }
                else
                {
                    // add datachunk at start for easier readability during debug
                    prompt += chunk;
                }

                // check for done
                if (totalChunks == datachunk.Length)
                {
                    // Reaching the last piece sends whatever has been built, regardless of its
                    // size.
                    dataResults.Add(
                        "\n{{{DataAggregate}}} " + recursive + "-" + (++prompt_number) + 
                        ":\n" + 
                        Http.AI_Get_Gemini_Response(prompt, temperature, topP, topK, maxOutputTokens)
                        );

                    // The labels are part of concatData, so their words count towards the
                    // threshold as well.
                    var concatData = dataResults.Aggregate((i, j) => i + j);
                    // Recursion stops at depth 5 even when the text is still too long, so at most
                    // five levels of requests are made before the report request.
                    if ((GetTokens(concatData) < wordsPerPrompt) || (recursive >= 5))
                    {
                        dataResults.Add(Http.AI_Get_Gemini_Response(reportPrompt + ": " + concatData, temperature, topP, topK, maxOutputTokens));
                    }
                    else
                    {
                        // The next level splits on the aggregate label, so each earlier response
                        // becomes one piece; the leading "\n" before the first label is a blank
                        // piece and is skipped. Above level 1 pieces are appended without index
                        // labels, and each keeps its "level-number:" prefix.
                        var progressive = ReduceData(ref recursive, preamblePrompt, reportPrompt, wordsPerPrompt, maxOutputTokens, temperature, topP, topK,
                            concatData, new string[] { "{{{DataAggregate}}}" });
                        // The deeper level's aggregates and report follow this level's aggregates
                        // in the result.
                        dataResults.AddRange(progressive);
                    }
                }
                else
                {
                    // Checked after the piece is added, so a prompt sent here holds more than
                    // wordsPerPrompt words, and a single oversized piece goes out on its own.
                    if (tokens > wordsPerPrompt)
                    {
                        // current prompt has perfect word length so let's summarize it
                        dataResults.Add(
                            "\n{{{DataAggregate}}} " + recursive + "-" + (++prompt_number) +
                            ":\n" +
                            Http.AI_Get_Gemini_Response(prompt, temperature, topP, topK, maxOutputTokens)
                            );

                        // Starts a fresh prompt with only the preamble; the piece index numbering
                        // continues across prompts.
                        prompt = preamblePrompt + ": ";
                        tokens = 0;
                    }
                }

            }
            return dataResults;
        }

        /// <summary>
        /// Indicates if a source path matches a specific input path.
        /// </summary>
        public bool IdentifyValue { get; private set; }

        /// <summary>
        /// Method to be called by script to indicate the identification status of a file.
        /// </summary>
        /// <param name="valid"></param>
        [ScriptInterfaceMethod(
             types: new ScriptType[] { ScriptType.SourceValidation },
             Description = "Indicates if a path matches the requirements for a specific input path."
            )]
        public void Identify(bool valid)
        {
            // The host reads IdentifyValue after the script runs; it stays false unless Identify
            // is called after the last Reset.
            IdentifyValue = valid;
        }

        /// <summary>
        /// Publishes a value to the output data table.
        /// </summary>
        /// <param name="name">Output data element name.</param>
        /// <param name="value">Output data element value.</param>
        [ScriptInterfaceMethod(
             types: new ScriptType[] { ScriptType.DataProcessing },
             Description = "Publishes a value to the output values table for use in one or more reports."
            )]
        public void Publish(string name, object value)
        {
            // Publishing the same name twice replaces the earlier schema entry rather than adding
            // a second one.
            PublishOutputData(name, value);
        }

        /// <summary>
        /// Diagnostic print. Prints the message to the log file.
        /// </summary>
        /// <param name="message"></param>
        [ScriptInterfaceMethod(types: new ScriptType[] {}, Description = "Prints a message to the log (for diagnostic purposes).")]
        public void Print(object message)
        {
            string value = null;

            // ArrayObject is checked first and uses its own text form; plain dictionaries and
            // object lists become indented JSON; anything else, including null which gives an
            // empty string, goes through Convert.ToString.
            if (message is ArrayObject)
            {
                value = (message as ArrayObject).ToString();
            }
            else if (message is Dictionary<string, object> || message is List<object>)
            {
                value = JsonConvert.SerializeObject(message, Newtonsoft.Json.Formatting.Indented);
            }
            else
            {
                value = Convert.ToString(message);
            }

            // The script tag set by Reset identifies which script printed.
            Log.Instance.WriteInfo(string.Format("Script \"{0}\" printed: {1}.\r\n", m_scriptTag, value));
        }

        /// <summary>
        /// Return an info value from the Schema or system.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [ScriptInterfaceMethod(types: new ScriptType[] {}, Description = "Returns a system or Schema information value.")]
        public string GetInfo(string key)
        {
            string value = "";
            // An unknown key raises ScriptError and returns an empty string, so the script keeps
            // running.
            if (InfoMap.ContainsKey(key))
            {
                value = InfoMap[key].Resolver();
            }
            else
            {
                OnScriptError(string.Format("Script \"{0}\" - Unrecognized GetInfo value \"{1}\".\r\n", m_scriptTag, key));
            }
            return value;
        }

        /// <summary>
        /// Return an input data by its tag name.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        [ScriptInterfaceMethod(types: new ScriptType[] {}, Description = "Returns the value of an input data element.")]
        public object GetInput(string tag)
        {
            object value = null;
            if (InputDataMap.ContainsKey(tag))
            {
                // Values go through GetValue, so numeric strings come back as numbers. An unknown
                // tag raises ScriptError and returns null.
                value = GetValue(InputDataMap[tag]);
            }
            else
            {
                OnScriptError(string.Format("Script \"{0}\" - Unrecognized GetInput tag \"{1}\".\r\n", m_scriptTag, tag));
            }
            return value;
        }

        /// <summary>
        /// Returns a constant value for its corresponding name.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        [ScriptInterfaceMethod(types: new ScriptType[] {}, Description = "Returns the value of a constant.")]
        public object GetConstant(string tag)
        {
            object value = null;
            if (ConstantMap.ContainsKey(tag))
            {
                // Same conversion and error handling as GetInput, against ConstantMap.
                value = GetValue(ConstantMap[tag]);
            }
            else
            {
                OnScriptError(string.Format("Script \"{0}\" - Unrecognized GetConstant tag \"{1}\".\r\n", m_scriptTag, tag));
            }
            return value;
        }

        /// <summary>
        /// Interface to list of informational variables.
        /// </summary>
        public IEnumerable<InfoVariable> InfoVariables
        {
            get
            {
                // Projected lazily, so each enumeration reflects the map contents at that time.
                return InfoMap == null ? new InfoVariable[] { } :
                    InfoMap.Select(kvp => new InfoVariable(kvp.Key, kvp.Value.Description));
            }
        }

        /// <summary>
        /// Interface to list of informational variables.
        /// </summary>
        public IDictionary<string, InfoVariableResolver> InfoMap { get; private set; }

        /// <summary>
        /// Interface to list of data element values.
        /// </summary>
        public IDictionary<string, object> InputDataMap { get; private set; }

        /// <summary>
        /// Interface to list of constant values.
        /// </summary>
        public IDictionary<string, object> ConstantMap { get; private set; }

        /// <summary>
        /// Raised by GetInfo, GetInput and GetConstant for unknown names, with the script tag in
        /// the message.
        /// </summary>
        public event EventHandler<ScriptErrorEventArgs> ScriptError;
        protected void OnScriptError(string message)
        {
            // Copying the delegate first keeps a handler removed between the null check and the
            // call from causing a null reference.
            var handler = ScriptError;
            if (handler != null) handler(this, new ScriptErrorEventArgs(message));
        }

        /// <summary>
        /// Used only in log and error messages; empty until Reset is called.
        /// </summary>
        String m_scriptTag = "";
        /// <summary>
        /// Call before each script run: sets the tag and clears the identification result of any
        /// earlier run.
        /// </summary>
        public void Reset(string scriptTag)
        {
            m_scriptTag = scriptTag;
            IdentifyValue = false;
        }

        #region Helper Methods

        /// <summary>
        /// Builds an OutputDataObject from a script value, turning missing values into "nodata" and
        /// treating NaN as an error, then replaces any schema entry with the same tag.
        /// </summary>
        void PublishOutputData(string name, object value)
        {
            var output = new OutputDataObject
            {
                Tag = name
            };

            if (value != null)
            {
                if (value is ArrayObject)
                {
                    var array = value as ArrayObject;
                    for (int i = 0; i < array.Length; ++i)
                    {
                        // A NaN element is logged and, outside dev tool mode, aborts the publish
                        // with an exception before the schema changes; in dev tool mode publishing
                        // continues with the NaN in place.
                        if (array[i] is NaNValue)
                        {
                            Log.Instance.WriteError(string.Format("Overflow (NaN) detected publishing to \"{0}\" (index {1})", name, i));
                            if (!BitIsDevToolMode())
                            {
                                throw new InvalidOperationException(string.Format("Overflow (NaN) detected publishing to \"{0}\"(index {1})", name, i));
                            }
                        }
                        else if (array[i] == null)
                        {
                            // Null elements are replaced in the script's own array, so the script
                            // sees "nodata" there afterwards.
                            array[i] = "nodata";
                        }
                    }
                    // The stored value is the array's own text form; Join over a single string
                    // returns it unchanged.
                    output.Value = string.Join(",", array.ToString());
                    output.IsList = true;
                }
                else
                {
                    if (value is NaNValue)
                    {
                        Log.Instance.WriteError(string.Format("Overflow (NaN) detected publishing to \"{0}\"", name));
                        if (!BitIsDevToolMode())
                        {
                            throw new InvalidOperationException(string.Format("Overflow (NaN) detected publishing to \"{0}\"", name));
                        }
                    }
                    else if (value.ToString() == "undefined")
                    {
                        // A value whose text is "undefined" is stored as "nodata", the same as
                        // null.
                        value = "nodata";
                    }
                    output.Value = value.ToString();
                    output.IsList = false;
                }
            }
            else
            {
                // IsList keeps its default for null values.
                output.Value = "nodata";
            }

            // Copy the report tag and description from the schema.
            var outParameter = MainModel.Instance.Schema.OutputDataObjects.FirstOrDefault(o => o.Tag == output.Tag);
            // Only the first schema entry with this tag is replaced, and its Description and
            // ReportTag are carried over; a tag not in the schema is added without them. The new
            // entry goes to the end of the list.
            if (outParameter != null)
            {
                output.Description = outParameter.Description;
                output.ReportTag = outParameter.ReportTag;
                // Remove the old value.
                MainModel.Instance.Schema.OutputDataObjects.Remove(outParameter);
            }
            // Now add the new value.
            MainModel.Instance.Schema.OutputDataObjects.Add(output);

            Log.Instance.WriteInfo(string.Format("Script \"{0}\" published:   {1} = {2}    \r\n", m_scriptTag, output.Tag, output.Value));
        }

        object GetValue(object value)
        {
            // Strings that parse as doubles under the current culture become numbers, so "3.5"
            // gives 3.5; other strings come back unchanged.
            if (value is string)
            {
                double n;
                if (double.TryParse(value as string, out n))
                {
                    return n;
                }
            }
            else if (value is List<string>)
            {
                // Lists of strings become a ReoScript ArrayObject with each item converted the
                // same way, so {"1", "x"} gives [1, "x"]. Any other type is returned as it is.
                var objectList = new List<object>();
                foreach (var listItem in value as List<string>)
                {
                    double n;
                    if (double.TryParse(listItem, out n))
                    {
                        objectList.Add(n);
                    }
                    else
                    {
                        objectList.Add(listItem);
                    }
                }
                return new ArrayObject { List = new System.Collections.ArrayList(objectList) };
            }

            return value;
        }

        /// <summary>
        /// Lock object shared by all instances; it serialises the InfoMap setup in the constructor.
        /// </summary>
        private static object s_syncRoot = new object();

        #endregion
    }
}
