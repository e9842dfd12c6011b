// Stand-in for Google.Cloud.AIPlatform.V1, written from this project's callers (Gemini.cs): the request and
// response messages, as plain classes with only the fields Gemini.cs sets or reads. They are not protobuf
// messages and are never sent anywhere.
using Google.Protobuf.Collections;

namespace Google.Cloud.AIPlatform.V1
{
    public class Part
    {
        /// <summary>
        /// Text, Role and Model accept null here, while the generated protobuf setters throw
        /// ArgumentNullException for a null string.
        /// </summary>
        public string Text { get; set; } = "";
    }

    public class Content
    {
        public string Role { get; set; } = "";
        public RepeatedField<Part> Parts { get; } = new RepeatedField<Part>();
    }

    public enum HarmCategory
    {
        Unspecified,
        HateSpeech,
        DangerousContent,
        Harassment,
        SexuallyExplicit,
    }

    public class SafetySetting
    {
        public HarmCategory Category { get; set; }
        public Types.HarmBlockThreshold Threshold { get; set; }

        public static class Types
        {
            /// <summary>
            /// The library's threshold enum has more values, so BlockNone has a different number
            /// there than here.
            /// </summary>
            public enum HarmBlockThreshold
            {
                Unspecified,
                BlockNone,
            }
        }
    }

    public class GenerationConfig
    {
        public float Temperature { get; set; }
        public float TopP { get; set; }
        public float TopK { get; set; }
        public int MaxOutputTokens { get; set; }
    }

    public class GenerateContentRequest
    {
        public string Model { get; set; } = "";
        public RepeatedField<Content> Contents { get; } = new RepeatedField<Content>();
        public GenerationConfig GenerationConfig { get; set; }
        public RepeatedField<SafetySetting> SafetySettings { get; } = new RepeatedField<SafetySetting>();
    }

    public class Candidate
    {
        public Content Content { get; set; }
        public Types.FinishReason FinishReason { get; set; }

        public static class Types
        {
            public enum FinishReason
            {
                Unspecified,
                Stop,
                MaxTokens,
                Safety,
            }
        }
    }

    public class GenerateContentResponse
    {
        public RepeatedField<Candidate> Candidates { get; } = new RepeatedField<Candidate>();
    }
}
