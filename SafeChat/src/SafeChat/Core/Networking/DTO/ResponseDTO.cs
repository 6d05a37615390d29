/*
 * Shapes for JSON API responses: a status with a typed payload, signature and HMAC metadata, and
 * error details with a log identifier, plus a wrapper holding typed data.
 */
namespace SafeChat.Core.Networking.DTO;

public class ApiMetaDataDTO
{
    public string Signature { get; set; }
    public string Hmac { get; set; }
}

public class ApiResponseDTO<T>
{
    public string Status { get; set; }
    public T Payload { get; set; }
    public ApiMetaDataDTO MetaData { get; set; }
    public ErrorDetailsDTO ErrorDetails { get; set; }
}

public class ErrorDetailsDTO
{
    public string Message { get; set; }
    public string LogId { get; set; }
}

public class OperationSuccessDTO<T>
{
    public T Data { get; set; }
}
