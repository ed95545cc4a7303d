using System;
using System.Net;
using System.Threading.Tasks;

namespace CyleNia.TIProGUI.AssistantV2
{
    /// <summary>
    /// Plain sentences for what went wrong asking the assistant.
    /// </summary>
    public static class AssistantErrors
    {
        public static string Explain(Exception exception)
        {
            // Cancellation is checked first and gets its own sentence, never the connection one.
            if (exception is OperationCanceledException)
                return "The question was cancelled.";
            if (exception is WebException || exception is System.Net.Http.HttpRequestException)
                return "The assistant could not be reached. Please check the connection and try again.";
            // A NotSupportedException's own message is shown as is, without the prefix the other
            // errors get.
            if (exception is NotSupportedException)
                return exception.Message;
            return "The assistant could not answer: " + exception.Message;
        }
    }
}
