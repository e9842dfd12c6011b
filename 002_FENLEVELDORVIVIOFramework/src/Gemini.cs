/*
 * Sends one text prompt to a Vertex AI generative model over a gRPC server stream and joins the
 * streamed chunks into a single string. The credential is parsed once from an embedded
 * service-account JSON string and kept in a static field shared by every instance, so a Gemini
 * object must be constructed before Query can authenticate. Each Query call builds a new client
 * for the regional endpoint, along with a request that carries the sampling settings and
 * per-category safety thresholds, and then reads the response stream to its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Cloud.AIPlatform.V1;
using Google.Api.Gax.Grpc;
using System.Windows.Forms;
using System.Threading;
using Google.Apis.Auth.OAuth2;
using FENLEVEL.DORVIVIO.Framework.DataModels;
using FENLEVEL.DORVIVIO.Framework.Logging;

namespace FENLEVEL.DORVIVIO.Framework
{
    public class Gemini
    {
        private IAccounting accounting;

        /// <summary>
        /// The writer is flushed so its buffered bytes reach the MemoryStream, and the stream is
        /// rewound to 0 so the reader starts at the first byte; the writer is not disposed because
        /// that would also close the returned stream.
        /// </summary>
        private static Stream GenerateStreamFromString(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// The credential is parsed only while the static field is still null, so the first
        /// successful construction sets it for all later instances and queries.
        /// </summary>
        public Gemini()
        {
            try
            {
                if (creds is null)
                {
                    // The using block disposes the temporary stream once FromStream has read it;
                    // CreateScoped limits the credential to the cloud-platform scope.
                    using (var stream = GenerateStreamFromString(file))
                        creds = GoogleCredential.FromStream(stream).CreateScoped("https://www.googleapis.com/auth/cloud-platform");
                }
            }
            catch (Exception)
            {
                // A failure is shown to the user in a message box rather than rethrown, so creds
                // stays null and the next construction tries again.
                System.Windows.MessageBox.Show("License Error. Contact Support at support@vendor.example");
            }
        }
        /// <summary>
        /// The endpoint and model path come from the parameters: with the defaults the host is
        /// "us-east4-aiplatform.googleapis.com" and the model is
        /// "projects/{projectId}/locations/us-east4/publishers/google/models/gemini-1.0-pro".
        /// </summary>
        public async Task<string> Query(
                                        string prompt,
                                        double temperature,
                                        double topP,
                                        double topK,
                                        int maxOutputTokens,
                                        string projectId = "<PROJECT_ID>",
                                        string location = "us-east4",
                                        string publisher = "google",
                                        string model = "gemini-1.0-pro"
                                        )
        {
            PredictionServiceClient predictionServiceClient = new PredictionServiceClientBuilder
            {
                Endpoint = location + "-aiplatform.googleapis.com",
                Credential = creds
            }.Build();

            // The request carries one USER-role turn that holds a single text part.
            Content content = new Content { Role = "USER" };
            content.Parts.AddRange(new List<Part>() { new Part() { Text = prompt } });

            // Initialize request argument(s)
            List<SafetySetting> safetySettings = new List<SafetySetting>()
            {
                new SafetySetting(){ Category = HarmCategory.HateSpeech, Threshold = SafetySetting.Types.HarmBlockThreshold.BlockNone },
                new SafetySetting(){ Category =  HarmCategory.DangerousContent, Threshold = SafetySetting.Types.HarmBlockThreshold.BlockNone },
                new SafetySetting(){ Category =  HarmCategory.Harassment, Threshold = SafetySetting.Types.HarmBlockThreshold.BlockNone },
                new SafetySetting(){ Category =  HarmCategory.SexuallyExplicit, Threshold = SafetySetting.Types.HarmBlockThreshold.BlockNone },
            };
            // The double arguments are narrowed to float to fit GenerationConfig, so temperature,
            // topP and topK lose precision beyond float range.
            GenerateContentRequest generateContentRequest = new GenerateContentRequest
            {
                // The name of the endpoint
                Model = "projects/" + projectId + "/locations/" + location + "/publishers/" + publisher + "/models/" + model,

                // Adds a single instance to the request. Multiple instances can be added if needed.
                Contents = { content },
                GenerationConfig = new GenerationConfig()
                {
                    Temperature = (float)temperature,
                    TopP = (float)topP,
                    TopK = (float)topK,
                    MaxOutputTokens = maxOutputTokens
                },
                SafetySettings = { safetySettings }
            };

            // initiate a response stream
            using (PredictionServiceClient.StreamGenerateContentStream response = predictionServiceClient.StreamGenerateContent(generateContentRequest))
            {
                // iterate through response content stream
                var fullText = new StringBuilder();
                AsyncResponseStream<GenerateContentResponse> responseStream = response.GetResponseStream();
                Application.DoEvents();
                Thread.Sleep(20);
                // ConfigureAwait(false) lets the code after each awaited chunk resume off the
                // caller's synchronization context, for example on a thread-pool thread rather
                // than the UI thread.
                await foreach (var responseItem in ((IAsyncEnumerable<GenerateContentResponse>)responseStream).ConfigureAwait(false))
                {
                    // Only the first candidate of each chunk is examined.
                    bool blockForSafetyReason = responseItem.Candidates[0].FinishReason == Candidate.Types.FinishReason.Safety;
                    if (blockForSafetyReason)
                    {
                        fullText.Append($"Blocked for safety reasons");
                    }
                    else
                    {
                        // Only the first part of the first candidate's content is appended from
                        // each chunk.
                        fullText.Append($"{responseItem.Candidates[0].Content.Parts[0].Text}");
                    }
                }

                // The chunks are joined in order of arrival, so streamed pieces "Hel" and "lo"
                // give "Hello".
                return fullText.ToString();
            }
        }

        private static readonly string file = "<SERVICE_ACCOUNT_JSON>";
        /// <summary>
        /// This static credential is shared across all instances; it is set by the constructor and
        /// read by every Query call.
        /// </summary>
        private static GoogleCredential creds = null;
    }
}
