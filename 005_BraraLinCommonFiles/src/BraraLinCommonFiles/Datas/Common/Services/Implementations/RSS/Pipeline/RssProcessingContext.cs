/*
 * A feed is processed by handing one RssProcessingContext through a series of steps. Each step
 * reads the Request and fills in the later state: the downloaded SourceXml and its encoding, an
 * optional Mapping, the Transform result, the RecordSetId, statistics and warnings. Each step
 * reports back through a StepResult. RssProcessingStepBase wraps a step's RunAsync so that its
 * timing and any exception end up in that result.
 */
using BraraLinCommonFiles.Models.Container;
using BraraLinCommonFiles.Models.RSS;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS.Pipeline
{
    /// <summary>
    /// State handed from one pipeline step to the next for one feed.
    /// </summary>
    public class RssProcessingContext
    {
        public RssProcessingRequest Request { get; set; } = new RssProcessingRequest();
        public DateTime StartTime { get; set; }
        public ProcessingStatistics Statistics { get; } = new ProcessingStatistics();
        public List<string> Warnings { get; } = new List<string>();
        public int? RecordSetId { get; set; }
        public string SourceXml { get; set; } = "";
        public string? DetectedEncoding { get; set; }
        public RssMappingModel? Mapping { get; set; }
        public TransformResult? Transform { get; set; }
    }

    public class StepResult
    {
        public bool Success { get; set; }
        public string Message { get; set; } = "";
        public string? ErrorCode { get; set; }
        public bool ContinuePipeline { get; set; }
        public long ElapsedMilliseconds { get; set; }

        /// <summary>
        /// Ok sets ContinuePipeline to true. Fail leaves it at its default of false, so a failed
        /// step asks for the pipeline to stop.
        /// </summary>
        public static StepResult Ok(string message = "") => new StepResult { Success = true, Message = message, ContinuePipeline = true };

        public static StepResult Fail(string errorCode, string message) => new StepResult { Success = false, ErrorCode = errorCode, Message = message };
    }

    public interface IRssProcessingStep
    {
        string StepName { get; }
        int Order { get; }
        bool CanSkip(RssProcessingContext context);
        Task<StepResult> ExecuteAsync(RssProcessingContext context);
    }

    /// <summary>
    /// Times each step and turns an exception into a failed step that stops the pipeline.
    /// </summary>
    public abstract class RssProcessingStepBase : IRssProcessingStep
    {
        public abstract string StepName { get; }
        public abstract int Order { get; }

        /// <summary>
        /// By default a step never asks to be skipped. Steps that depend on the mode or on earlier
        /// state override this.
        /// </summary>
        public virtual bool CanSkip(RssProcessingContext context) => false;

        public async Task<StepResult> ExecuteAsync(RssProcessingContext context)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            StepResult result;
            try
            {
                result = await RunAsync(context);
            }
            catch (Exception ex)
            {
                // The error code is derived from the step name. For example, an exception in
                // "Transformation" becomes TRANSFORMATION_ERROR, with the exception's message as
                // the text.
                result = StepResult.Fail(StepName.ToUpperInvariant() + "_ERROR", ex.Message);
            }
            // The elapsed time is recorded on success, on a returned failure and on a caught
            // exception alike.
            result.ElapsedMilliseconds = watch.ElapsedMilliseconds;
            return result;
        }

        protected abstract Task<StepResult> RunAsync(RssProcessingContext context);
    }
}
