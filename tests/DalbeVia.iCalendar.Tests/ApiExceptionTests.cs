/*
 * Checks the Message and Code that each ApiException constructor gives. For Forbidden, a non-empty
 * inner message is kept, and an empty or missing one falls back to the code's default text.
 * AuthError shows its default text despite an inner message, and no arguments gives an empty
 * message.
 */
using DalbeVia.iCalendar.CalDav.Server;

namespace DalbeVia.iCalendar.Tests;

public class ApiExceptionTests
{
    [Fact]
    public void Message_IsTheDefaultTextOfTheCode()
    {
        Assert.Equal("Access to this calendar", new ApiException(ApiStatusCode.Forbidden, new Exception("Access to this calendar")).Message);
        Assert.Equal("Доступ запрещён", new ApiException(ApiStatusCode.Forbidden, new Exception("")).Message);
        Assert.Equal("Доступ запрещён", new ApiException(ApiStatusCode.Forbidden).Message);
        Assert.Equal("Неверный логин или пароль.", new ApiException(ApiStatusCode.AuthError, new Exception("inner")).Message);
        Assert.Equal(string.Empty, new ApiException().Message);
        Assert.Equal(ApiStatusCode.UnknownError, new ApiException(new Exception("inner")).Code);
    }
}
