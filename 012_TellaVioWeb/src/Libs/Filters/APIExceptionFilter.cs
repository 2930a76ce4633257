using TellaVio.Web.Libs.Exceptions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;

namespace TellaVio.Web.Libs.Filters;

/// <summary>
/// This filter maps API exceptions to a JSON ApiError and sets the HTTP status. The order of the
/// checks matters: the license exception is tested before TellaVioException, so it keeps its 403.
/// </summary>
public class ApiExceptionFilter : ExceptionFilterAttribute {
    ILogger<ApiExceptionFilter> logger;
    public ApiExceptionFilter(
          ILogger<ApiExceptionFilter> logger ) {
        this.logger = logger;
    }
    /// <summary>
    /// Get's exception that occurred from exception object and sends it in API response.
    /// </summary>
    /// <param name="context"></param>
    public override void OnException(ExceptionContext context) {
        ApiError apiError = null;
        if (context.Exception is UnauthorizedAccessException) {
            // Unauthrized Access Exception occurred
            logger.LogInformation("Unauthorized Request");
            apiError = new ApiError("Unauthorized Access");
            context.HttpContext.Response.StatusCode = StatusCodes.Status401Unauthorized;
        }
        else if (context.Exception is TellaVio.Entities.Exceptions.TellaVioLicenseException) {
            // License limit exceeded
            logger.LogError("TellaVio License Exceeded Exception: {0}", context.Exception.FullMessage());
            apiError = new ApiError(context.Exception.Message);
            context.HttpContext.Response.StatusCode = StatusCodes.Status403Forbidden;
        }
        else if (context.Exception is TellaVio.Entities.Exceptions.TellaVioException) {
            // Tellavio Exception occurred
            logger.LogError("TellaVio Exception: {0}", context.Exception.FullMessage());
            apiError = new ApiError(context.Exception.Message);
            context.HttpContext.Response.StatusCode = StatusCodes.Status400BadRequest;
        }
        else if (context.Exception is TellaVioNotAuthorizedException) {
            // Unauthorized Request
            logger.LogError("TellaVio Unauthorized Request");
            apiError = new ApiError(context.Exception.Message);
            context.HttpContext.Response.StatusCode = StatusCodes.Status401Unauthorized;
        }
        else {
            // Unhandled errors
            string? msg = context.Exception is TellaVio.Entities.Exceptions.TellaVioException ? context.Exception.GetBaseException().Message : "An unhandled error occurred.";
            string? stackTrace = context.Exception is TellaVio.Entities.Exceptions.TellaVioException ? context.Exception.StackTrace : null;
            apiError = new ApiError(msg);
            apiError.detail = stackTrace;
            logger.LogError("General Exception: {0}", context.Exception.FullMessage());
            context.HttpContext.Response.StatusCode = StatusCodes.Status500InternalServerError;
        }
        // Setting Result marks the response as the filter's JSON body along with the status code
        // chosen above.
        context.Result = new JsonResult(apiError);
        base.OnException(context);
    }
}

public class ApiError {
    public string? message { get; set; }
    public bool isError { get; set; }
    public string? detail { get; set; }
    /// <summary>
    /// Every ApiError carries isError set to true, whatever its message.
    /// </summary>
    public ApiError(string? message) {
        this.message = message;
        isError = true;
    }
}
