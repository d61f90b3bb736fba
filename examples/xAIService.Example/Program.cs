/*
 * Runs a web host that exposes the AI service through an MVC controller under api/Ai. The
 * configuration, validation and sign-in objects the controller takes are registered as singletons,
 * and AddXAIService then adds the service from the app configuration.
 */
using Microsoft.AspNetCore.Mvc;
using xAiService.Controllers;
using xAiService.DI;
using xAiService.Interfaces;
using xCommons.Configurations;
using xCommons.Providers;
using xIdentityService.Interfaces;
using xIdentityService.Providers;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddSingleton<XAppConfiguration>();
builder.Services.AddSingleton<XValidationProvider>();
// One in-memory provider with no token sets backs both token interfaces, so lookups and refreshes
// share one store.
var signIn = new XMemoryIdentityProvider();
builder.Services.AddSingleton<IXTokenProvider>(signIn);
builder.Services.AddSingleton<IXIdentityProvider>(signIn);
builder.Services.AddXAIService(builder.Configuration);

var app = builder.Build();
app.MapControllers();
app.Run();

[Route("api/[controller]")]
public class AiController : XAiServiceControllerBase
{
    public AiController(ILogger<AiController> logger, IXAiService aiService, XAppConfiguration appConfiguration, IXIdentityProvider identityProvider, XValidationProvider validationProvider)
        : base(logger, aiService, appConfiguration, identityProvider, validationProvider)
    {
    }
}
