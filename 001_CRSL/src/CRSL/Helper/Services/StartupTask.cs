/*
 * A hosted service that, when the host starts, first awaits a cloud data sync and only then
 * launches the Electron front end. Stopping does nothing beyond logging.
 */
using CRSL.Helper.Artifacts;
using SellaLix.Helper.Services;
using Microsoft.Extensions.Hosting;
using CRSL.Helper.Services;

namespace CRSL.Helper.Services
{
    /// <summary>
    /// Represents a hosted service that performs actions on startup, such as starting the cloud service
    /// </summary>
    public class StartupTask : IHostedService
    {
        private readonly CloudService _cloudSyncService;

        public StartupTask(CloudService cloudSyncService)
        {
            _cloudSyncService = cloudSyncService;
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            Console.Out.WriteLineWithTimestamp("Startup task is running...", SerilogLogTypes.Information);
            // If the sync throws, the exception leaves StartAsync before the Electron launch runs.
            await _cloudSyncService.SyncDataFromCloudAsync();
            LaunchElectron.LaunchElectronApp();
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            Console.Out.WriteLineWithTimestamp("Startup task is stopping...", SerilogLogTypes.Information);
            return Task.CompletedTask;
        }
    }
}
