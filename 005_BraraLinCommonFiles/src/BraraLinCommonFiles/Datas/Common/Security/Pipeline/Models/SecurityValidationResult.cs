namespace BraraLinCommonFiles.Datas.Common.Security.Pipeline.Models
{
    /// <summary>
    /// Outcome of a security check: valid or blocked, with a risk score from 0 (clean) to 10.
    /// </summary>
    public class SecurityValidationResult
    {
        public string ValidatorName { get; set; } = "";
        public bool IsValid { get; set; }
        public int RiskScore { get; set; }
        public string? BlockReason { get; set; }
        public List<string> Errors { get; } = new List<string>();
        public IDictionary<string, object> Details { get; } = new Dictionary<string, object>();

        public void Block(string reason)
        {
            IsValid = false;
            BlockReason = reason;
            Errors.Add(reason);
        }

        public void AddError(string error)
        {
            IsValid = false;
            Errors.Add(error);
        }
    }
}
