// Stand-in for the hosted generative model of Google.Cloud.AIPlatform.V1, written from this project's callers
// (Gemini.cs). It reaches no server and signs in nowhere. Like the real service it refuses a call that carries
// no credential (RpcException, StatusCode.Unauthenticated, raised while the answer stream is read). Given a
// credential, the "model" answers with an extractive summary of the prompt: the sentences whose words recur most,
// in their original order, up to MaxOutputTokens words, streamed in a few chunks. It does not use the endpoint,
// the model name, the sampling values or the safety settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Google.Api.Gax.Grpc;
using Google.Apis.Auth.OAuth2;
using Grpc.Core;

namespace Google.Cloud.AIPlatform.V1
{
    public sealed class PredictionServiceClientBuilder
    {
        public string Endpoint { get; set; }
        public ICredential Credential { get; set; }

        public PredictionServiceClient Build() => new PredictionServiceClient(Credential);
    }

    public class PredictionServiceClient
    {
        private readonly ICredential credential;

        internal PredictionServiceClient(ICredential credential)
        {
            this.credential = credential;
        }

        public virtual StreamGenerateContentStream StreamGenerateContent(GenerateContentRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (credential == null)
            {
                var refused = new Status(StatusCode.Unauthenticated, "The request carries no credential.");
                return new StreamGenerateContentStream(new ResponseReader(new List<GenerateContentResponse>(), refused));
            }
            return new StreamGenerateContentStream(new ResponseReader(Answer(request), Status.DefaultSuccess));
        }

        /// <summary>The streamed answer of one call, wrapped by Gax so it can be read with await foreach.</summary>
        public sealed class StreamGenerateContentStream : ServerStreamingBase<GenerateContentResponse>
        {
            private readonly AsyncServerStreamingCall<GenerateContentResponse> call;

            internal StreamGenerateContentStream(ResponseReader reader)
            {
                call = new AsyncServerStreamingCall<GenerateContentResponse>(
                    reader, Task.FromResult(new Metadata()), () => reader.Status, () => new Metadata(), () => { });
            }

            public override AsyncServerStreamingCall<GenerateContentResponse> GrpcCall => call;
        }

        internal sealed class ResponseReader : IAsyncStreamReader<GenerateContentResponse>
        {
            private readonly List<GenerateContentResponse> chunks;
            private int next;

            internal ResponseReader(List<GenerateContentResponse> chunks, Status status)
            {
                this.chunks = chunks;
                Status = status;
            }

            internal Status Status { get; }

            public GenerateContentResponse Current { get; private set; }

            public Task<bool> MoveNext(CancellationToken cancellationToken)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (Status.StatusCode != StatusCode.OK)
                    return Task.FromException<bool>(new RpcException(Status));
                if (next == chunks.Count)
                    return Task.FromResult(false);
                Current = chunks[next++];
                return Task.FromResult(true);
            }
        }

        private static readonly Regex SentenceBreak = new Regex(@"(?<=[.!?])\s+|[\r\n]+");
        private static readonly Regex LongWord = new Regex(@"\w{4,}");

        private static List<GenerateContentResponse> Answer(GenerateContentRequest request)
        {
            string prompt = string.Join("\n", request.Contents.SelectMany(c => c.Parts).Select(p => p.Text));
            // Callers write "instruction: material"; the material is what gets summarized.
            int colon = prompt.IndexOf(": ", StringComparison.Ordinal);
            string material = colon < 0 ? prompt : prompt.Substring(colon + 2);
            int limit = request.GenerationConfig?.MaxOutputTokens ?? 0;
            if (limit <= 0)
                limit = int.MaxValue;

            string[] sentences = SentenceBreak.Split(material).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
            var counts = LongWords(material).GroupBy(w => w).ToDictionary(g => g.Key, g => g.Count());
            double Score(string sentence)
            {
                var words = LongWords(sentence).ToList();
                return words.Count == 0 ? 0 : words.Average(w => counts[w]);
            }

            // Best sentences first while they fit; the best one is taken (and cut) even if it alone is too long.
            var picked = new List<int>();
            int used = 0;
            foreach (int i in Enumerable.Range(0, sentences.Length).OrderByDescending(i => Score(sentences[i])).ThenBy(i => i))
            {
                int n = Words(sentences[i]).Length;
                if (picked.Count == 0 || used + n <= limit)
                {
                    picked.Add(i);
                    used += n;
                }
            }
            string[] answer = Words(string.Join(" ", picked.OrderBy(i => i).Select(i => sentences[i])));
            var finish = answer.Length > limit ? Candidate.Types.FinishReason.MaxTokens : Candidate.Types.FinishReason.Stop;
            answer = answer.Take(limit).ToArray();

            // Up to three chunks; joined with no separator they give the answer back.
            var chunks = new List<GenerateContentResponse>();
            int size = Math.Max(1, (answer.Length + 2) / 3);
            for (int start = 0; start == 0 || start < answer.Length; start += size)
            {
                bool last = start + size >= answer.Length;
                string text = string.Join(" ", answer.Skip(start).Take(size)) + (last ? "" : " ");
                var content = new Content { Role = "model" };
                content.Parts.Add(new Part { Text = text });
                var response = new GenerateContentResponse();
                response.Candidates.Add(new Candidate
                {
                    Content = content,
                    FinishReason = last ? finish : Candidate.Types.FinishReason.Unspecified,
                });
                chunks.Add(response);
            }
            return chunks;
        }

        private static string[] Words(string text) =>
            text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

        private static IEnumerable<string> LongWords(string text) =>
            LongWord.Matches(text.ToLowerInvariant()).Cast<Match>().Select(m => m.Value);
    }
}
