/*
 * Attaches an ApiStatusCode to an exception. Every constructor chains into the (code, message,
 * inner) constructor. When no message is passed, GetMessage derives one from the code.
 */
using System;

namespace DalbeVia.iCalendar.CalDav.Server;

public class ApiException : Exception
{
	public ApiException() : this(ApiStatusCode.UnknownError)
	{
		
	}

	/// <summary>
	/// ErrorCodes is only set by the two int-taking constructors and otherwise stays 0; this one
	/// passes a null message instead of deriving one.
	/// </summary>
	public ApiException(ApiStatusCode code, int errorCodes) : this(code, null, null)
	{
		this.ErrorCodes = errorCodes;
	}

	public ApiException(ApiStatusCode code, int errorCodes, string message) : this(code, message)
	{
		this.ErrorCodes = errorCodes;
	}
	
	public ApiException(Exception exception) : this(ApiStatusCode.UnknownError, exception)
	{
		
	}

	public ApiException(ApiStatusCode code) : this(code, GetMessage(code, null))
	{
	}

	public ApiException(ApiStatusCode code, string message) : this(code, message, null)
	{
	}

	public ApiException(ApiStatusCode code, Exception exception) : this(code, GetMessage(code, exception), exception)
	{
	}

	public ApiException(ApiStatusCode code, string message, Exception exception) : base(message, exception)
	{
		Code = code;
	}

	public ApiStatusCode Code { get; }

	public int ErrorCodes { get; }

	/// <summary>
	/// Forbidden uses the inner exception's message when it is non-empty, otherwise a fixed text;
	/// AuthError gets a fixed text; any other code yields an empty string.
	/// </summary>
	public static string GetMessage(ApiStatusCode code, Exception exception) => code switch
	{
		ApiStatusCode.Forbidden => !String.IsNullOrEmpty(exception?.Message) ? exception?.Message : "Доступ запрещён",
		ApiStatusCode.AuthError => "Неверный логин или пароль.",
		_ => String.Empty
	};
}
