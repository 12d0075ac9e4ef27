// Stands in for the OPC UA .NET stack: the result of a service or operation (status code, texts, inner result) and
// the exception that carries it.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Opc.Ua
{
    public class ServiceResult
    {
        public static readonly ServiceResult Good = new ServiceResult(StatusCodes.Good);

        public ServiceResult(StatusCode code) { StatusCode = code; }
        public ServiceResult(uint code) { StatusCode = code; }
        public ServiceResult(StatusCode code, LocalizedText localizedText) { StatusCode = code; LocalizedText = localizedText; }
        public ServiceResult(StatusCode code, string symbolicId, string namespaceUri, LocalizedText localizedText) : this(code, localizedText) { SymbolicId = symbolicId; NamespaceUri = namespaceUri; }
        public ServiceResult(StatusCode code, ServiceResult innerResult) { StatusCode = code; InnerResult = innerResult; }
        public ServiceResult(StatusCode code, LocalizedText localizedText, ServiceResult innerResult) : this(code, localizedText) { InnerResult = innerResult; }
        public ServiceResult(Exception e) : this(e, StatusCodes.BadUnexpectedError) { }
        public ServiceResult(Exception e, uint defaultCode)
        {
            if (e is ServiceResultException sre)
            {
                StatusCode = sre.StatusCode; LocalizedText = sre.LocalizedText; AdditionalInfo = sre.AdditionalInfo;
                if (sre.Result?.InnerResult != null) InnerResult = sre.Result.InnerResult;
            }
            else
            {
                StatusCode = defaultCode;
                LocalizedText = e?.Message;
                AdditionalInfo = e?.ToString();
                if (e?.InnerException != null) InnerResult = new ServiceResult(e.InnerException);
            }
        }
        public ServiceResult(uint code, Exception e) : this(e, code) { }
        public ServiceResult(StatusCode code, string format, params object[] args) { StatusCode = code; LocalizedText = args != null && args.Length > 0 ? string.Format(format, args) : format; }

        public StatusCode StatusCode { get; private set; }
        public string SymbolicId { get; private set; }
        public string NamespaceUri { get; private set; }
        public LocalizedText LocalizedText { get; private set; }
        public string AdditionalInfo { get; private set; }
        public ServiceResult InnerResult { get; private set; }
        public uint Code => StatusCode.Code;

        public static ServiceResult Create(uint code, string format, params object[] args) => new ServiceResult(code, format, args);
        public static ServiceResult Create(Exception e, uint defaultCode, string format, params object[] args)
            => new ServiceResult(e is ServiceResultException s ? s.StatusCode : defaultCode, new LocalizedText(args != null && args.Length > 0 ? string.Format(format, args) : format), e != null ? new ServiceResult(e, defaultCode) : null);
        public static bool IsGood(ServiceResult status) => status == null || StatusCode.IsGood(status.StatusCode);
        public static bool IsNotGood(ServiceResult status) => status != null && StatusCode.IsNotGood(status.StatusCode);
        public static bool IsBad(ServiceResult status) => status != null && StatusCode.IsBad(status.StatusCode);
        public static bool IsNotBad(ServiceResult status) => status == null || StatusCode.IsNotBad(status.StatusCode);
        public static bool IsUncertain(ServiceResult status) => status != null && StatusCode.IsUncertain(status.StatusCode);

        public override string ToString()
        {
            string text = StatusCode.ToString();
            if (!LocalizedText.IsNullOrEmpty(LocalizedText)) text += " '" + LocalizedText.Text + "'";
            return text;
        }

        public string ToLongString()
        {
            string text = ToString();
            if (!string.IsNullOrEmpty(AdditionalInfo)) text += Environment.NewLine + AdditionalInfo;
            if (InnerResult != null) text += Environment.NewLine + "===> " + InnerResult.ToLongString();
            return text;
        }

        public static implicit operator ServiceResult(StatusCode code) => new ServiceResult(code);
        public static implicit operator ServiceResult(uint code) => new ServiceResult(code);
    }

    [Serializable]
    public class ServiceResultException : Exception
    {
        private readonly ServiceResult m_result;

        public ServiceResultException() : base("A UA specific error occurred.") { m_result = new ServiceResult(StatusCodes.Bad); }
        public ServiceResultException(string message) : base(message) { m_result = new ServiceResult(StatusCodes.Bad, new LocalizedText(message)); }
        public ServiceResultException(Exception e, uint defaultCode) : base(e?.Message ?? StatusCodes.GetBrowseName(defaultCode), e) { m_result = new ServiceResult(e, defaultCode); }
        public ServiceResultException(string message, Exception e) : base(message, e) { m_result = new ServiceResult(e is ServiceResultException s ? s.StatusCode : StatusCodes.Bad, new LocalizedText(message)); }
        public ServiceResultException(uint statusCode) : base(StatusCodes.GetBrowseName(statusCode)) { m_result = new ServiceResult(statusCode); }
        public ServiceResultException(uint statusCode, string message) : base(message) { m_result = new ServiceResult(statusCode, new LocalizedText(message)); }
        public ServiceResultException(uint statusCode, Exception e) : base(e?.Message ?? StatusCodes.GetBrowseName(statusCode), e) { m_result = new ServiceResult(statusCode, new LocalizedText(e?.Message), e != null ? new ServiceResult(e) : null); }
        public ServiceResultException(uint statusCode, string message, Exception e) : base(message, e) { m_result = new ServiceResult(statusCode, new LocalizedText(message), e != null ? new ServiceResult(e) : null); }
        public ServiceResultException(ServiceResult status) : base(status?.LocalizedText?.Text ?? status?.StatusCode.ToString()) { m_result = status ?? new ServiceResult(StatusCodes.Bad); }
        protected ServiceResultException(SerializationInfo info, StreamingContext context) : base(info, context) { m_result = new ServiceResult(StatusCodes.Bad); }

        public uint StatusCode => m_result.StatusCode.Code;
        public LocalizedText LocalizedText => m_result.LocalizedText;
        public string AdditionalInfo => m_result.AdditionalInfo;
        public string SymbolicId => m_result.SymbolicId;
        public string NamespaceUri => m_result.NamespaceUri;
        public ServiceResult Result => m_result;
        public ServiceResult InnerResult => m_result.InnerResult;
        public IList<ServiceResult> InnerResults => m_result.InnerResult != null ? new List<ServiceResult> { m_result.InnerResult } : new List<ServiceResult>();

        public static ServiceResultException Create(uint code, string format, params object[] args)
            => new ServiceResultException(code, args != null && args.Length > 0 ? string.Format(format, args) : format);
        public static ServiceResultException Create(uint code, Exception e, string format, params object[] args)
            => new ServiceResultException(code, args != null && args.Length > 0 ? string.Format(format, args) : format, e);

        public override string Message => base.Message;
        public override string ToString() => m_result.ToLongString() + Environment.NewLine + StackTrace;
    }
}

namespace Opc.Ua
{
    /// <summary>The checks a client makes on the lists a service returns.</summary>
    public class ClientBase
    {
        public static void ValidateResponse(System.Collections.IList response, System.Collections.IList request)
        {
            if (response == null || request == null || response.Count != request.Count)
                throw new ServiceResultException(StatusCodes.BadUnexpectedError, "The server returned a list without the expected number of elements.");
        }
        public static void ValidateDiagnosticInfos(DiagnosticInfoCollection response, System.Collections.IList request)
        {
            if (response != null && response.Count > 0 && response.Count != request.Count)
                throw new ServiceResultException(StatusCodes.BadUnexpectedError, "The server forgot to fill in the DiagnosticInfos array correctly when returning an operation level error.");
        }
        /// <summary>The result of one operation of a service call, with the diagnostic text the server sent for it.</summary>
        public static ServiceResult GetResult(StatusCode statusCode, int index, DiagnosticInfoCollection diagnosticInfos, ResponseHeader responseHeader)
        {
            if (StatusCode.IsGood(statusCode)) return ServiceResult.Good;
            DiagnosticInfo info = diagnosticInfos != null && index >= 0 && index < diagnosticInfos.Count ? diagnosticInfos[index] : null;
            return info?.AdditionalInfo != null ? new ServiceResult(statusCode, new LocalizedText(info.AdditionalInfo)) : new ServiceResult(statusCode);
        }
    }
}
