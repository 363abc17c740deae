namespace DalbeVia.iCalendar.CalDav.Server;

/// <summary>
/// The status an ApiException carries; GetMessage picks its default text from it.
/// </summary>
public enum ApiStatusCode
{
	UnknownError,
	Forbidden,
	AuthError
}
