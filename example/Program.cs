/*
 * Runs one application-service method from the command line. It first splits the arguments into
 * positional words, caller claims, HTTP headers and form fields. Then it finds the named interface
 * and its best-fitting method by reflection, before the ABP application is started. The call runs
 * inside one scope whose current principal and HttpContext carry those claims, headers and form.
 * The result prints as indented JSON, followed by anything the service wrote to the response body.
 * Exit code 2 is bad usage, 1 a thrown call, 0 success.
 */
using System.Reflection;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using QuaviNia.XTime.Shop;
using QuaviNia.XTime.Shop.Example;
using Volo.Abp;
using Volo.Abp.Security.Claims;

// dotnet run --project example -- <ServiceInterface> <Method> ['<json of the arguments>'] [--user <guid>] [--tenant <guid>] [--header name=value] [--form name=value]
const string Usage = "usage: <ServiceInterface> <Method> ['<json of the arguments>'] [--user <guid>] [--tenant <guid>] [--header name=value]... [--form name=value]...";

// Set before the application is created; the double underscores stand for configuration section
// separators, so configuration reads Abp:Telemetry:IsEnabled as false.
Environment.SetEnvironmentVariable("Abp__Telemetry__IsEnabled", "false");

var positional = new List<string>();
var claims = new List<Claim>();
var headers = new List<(string Name, string Value)>();
var form = new Dictionary<string, Microsoft.Extensions.Primitives.StringValues>();
for (var i = 0; i < args.Length; i++)
{
    var option = args[i];
    // An option with nothing after it fails the length test and is kept as a positional word, as
    // is any option not listed here.
    if (option is "--user" or "--tenant" or "--header" or "--form" && i + 1 < args.Length)
    {
        var value = args[++i];
        switch (option)
        {
            case "--user":
                // A value that is not a GUID throws here, before any service exists; parsing and
                // re-printing stores every GUID in one canonical form.
                claims.Add(new Claim(AbpClaimTypes.UserId, Guid.Parse(value).ToString()));
                break;
            case "--tenant":
                claims.Add(new Claim(AbpClaimTypes.TenantId, Guid.Parse(value).ToString()));
                break;
            default:
                // Only the first '=' splits: "a=b=c" gives name a and value b=c, and "a=" gives an
                // empty value, while a missing '=' (-1) or an empty name (0) is refused.
                var equals = value.IndexOf('=');
                if (equals <= 0)
                {
                    Console.Error.WriteLine($"{option} takes name=value, not '{value}'");
                    return 2;
                }

                if (option == "--form")
                {
                    // A repeated form name keeps its last value.
                    form[value[..equals]] = value[(equals + 1)..];
                }
                else
                {
                    headers.Add((value[..equals], value[(equals + 1)..]));
                }
                break;
        }
    }
    else
    {
        positional.Add(option);
    }
}

// Interface and method are required; the JSON object is optional.
if (positional.Count is < 2 or > 3)
{
    Console.Error.WriteLine(Usage);
    return 2;
}

// Only the assembly of ShopApplicationModule is searched; a simple or full name matches, and the
// first match wins if two interfaces share a simple name.
var serviceType = typeof(ShopApplicationModule).Assembly.GetTypes()
    .FirstOrDefault(t => t.IsInterface && (t.Name == positional[0] || t.FullName == positional[0]));
if (serviceType == null)
{
    Console.Error.WriteLine($"No service interface named {positional[0]}.");
    return 2;
}

var arguments = positional.Count == 3 ? JObject.Parse(positional[2]) : new JObject();
// GetMethods on an interface omits inherited members, hence the Concat. A name matches as given or
// with Async added, and every JSON property must name some parameter, ignoring case. Example: JSON
// holding only id, against M(Guid id) and M(Guid id, Dto input), leaves the second needing one
// absent argument, so M(Guid id) wins.
var method = serviceType.GetMethods().Concat(serviceType.GetInterfaces().SelectMany(i => i.GetMethods()))
    .Where(m => m.Name == positional[1] || m.Name == positional[1] + "Async")
    .Where(m => arguments.Properties().All(p => m.GetParameters().Any(x => string.Equals(x.Name, p.Name, StringComparison.OrdinalIgnoreCase))))
    // The overload that needs no argument the JSON leaves out, then the one that takes the most.
    .OrderBy(m => m.GetParameters().Count(x => !x.HasDefaultValue && arguments.GetValue(x.Name!, StringComparison.OrdinalIgnoreCase) == null))
    .ThenByDescending(m => m.GetParameters().Length)
    // Overloads with the same parameter names: the one whose argument types have the JSON objects' fields.
    .ThenByDescending(m => m.GetParameters().Sum(x => arguments.GetValue(x.Name!, StringComparison.OrdinalIgnoreCase) is JObject value
        ? value.Properties().Count(p => x.ParameterType.GetProperty(p.Name, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance) != null) : 0))
    // Still tied (every field fits both): the argument types with the fewest fields, the closest fit.
    .ThenBy(m => m.GetParameters().Sum(x => arguments.GetValue(x.Name!, StringComparison.OrdinalIgnoreCase) is JObject ? x.ParameterType.GetProperties().Length : 0))
    .FirstOrDefault();
if (method == null)
{
    Console.Error.WriteLine($"{serviceType.Name} has no method {positional[1]} taking the parameters {string.Join(", ", arguments.Properties().Select(p => p.Name))}.");
    return 2;
}

// Built only after the checks above pass, so usage errors return without starting the application;
// BasePath makes configuration files load from beside the program.
using var application = await AbpApplicationFactory.CreateAsync<ShopExampleModule>(options =>
{
    options.Configuration.BasePath = AppContext.BaseDirectory;
});
await application.InitializeAsync();

using var scope = application.ServiceProvider.CreateScope();
// A null authentication type makes IsAuthenticated false, so without --user or --tenant the call
// runs as an anonymous caller.
var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, claims.Count > 0 ? "example" : null));
// Disposing the returned handle at program end restores the previous principal.
using var principalChange = scope.ServiceProvider.GetRequiredService<ICurrentPrincipalAccessor>().Change(principal);
var httpContext = new DefaultHttpContext { User = principal, RequestServices = scope.ServiceProvider };
foreach (var (name, value) in headers)
{
    // The indexer replaces, so with a repeated --header name only the last value stays.
    httpContext.Request.Headers[name] = value;
}

if (form.Count > 0)
{
    // A posted form (a payment service's notify).
    httpContext.Request.ContentType = "application/x-www-form-urlencoded";
    httpContext.Request.Form = new FormCollection(form);
}

// Captured in memory so whatever the service writes can be printed after the call.
var responseBody = new MemoryStream();
httpContext.Response.Body = responseBody;

scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = httpContext;

try
{
    var service = scope.ServiceProvider.GetRequiredService(serviceType);
    // A present JSON value is converted to the parameter type by Newtonsoft. An absent one becomes
    // the declared default, else default for value types or null for references. So a method
    // taking Guid id, called with no JSON, receives Guid.Empty.
    var values = method.GetParameters().Select(parameter =>
    {
        var token = arguments.GetValue(parameter.Name, StringComparison.OrdinalIgnoreCase);
        if (token != null)
        {
            return token.ToObject(parameter.ParameterType);
        }

        return parameter.HasDefaultValue ? parameter.DefaultValue
            : parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
    }).ToArray();

    // Exceptions thrown by the method itself arrive wrapped in TargetInvocationException and are
    // unwrapped in the catch below.
    var result = method.Invoke(service, values);
    if (result is Task task)
    {
        await task;
        // The declared return type decides, not the task's runtime type, since the task behind a
        // plain Task method may be of a generic type; for Task<T> the Result is read by reflection
        // because T is unknown here.
        result = method.ReturnType.IsGenericType ? task.GetType().GetProperty(nameof(Task<object>.Result))!.GetValue(task) : null;
    }

    // Enums print by name; a plain Task method prints null.
    Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented, new StringEnumConverter()));
    // DefaultHttpContext starts with status 200, so that shows unless the service set another; the
    // body is decoded as UTF-8.
    if (responseBody.Length > 0)
    {
        // What the service wrote to the HTTP response itself (a notify's answer).
        Console.WriteLine($"HTTP {httpContext.Response.StatusCode}: {System.Text.Encoding.UTF8.GetString(responseBody.ToArray())}");
    }

    return 0;
}
catch (Exception exception)
{
    // Loops because these wrappers can nest; exceptions of other types are shown as they are, even
    // with an inner exception.
    while (exception is TargetInvocationException { InnerException: not null } or AggregateException { InnerException: not null })
    {
        exception = exception.InnerException!;
    }

    Console.Error.WriteLine($"{exception.GetType().FullName}: {exception.Message}");
    return 1;
}
