/*
 * Exposes a POST endpoint that asks the host to stop the application.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;

namespace SellaLix.Controllers
{
    [ApiController]
    [Route("api/shutdown")]
    public class ShutdownController : ControllerBase
    {
        private readonly IHostApplicationLifetime _appLifetime;

        public ShutdownController(IHostApplicationLifetime appLifetime)
        {
            _appLifetime = appLifetime;
        }

        [HttpPost]
        public IActionResult Shutdown()
        {
            // StopApplication returns after signalling shutdown, so the OK reply is still
            // returned.
            _appLifetime.StopApplication();
            return Ok("Shutting down");
        }
    }
}
