/*
 * A Quartz job that, on each trigger, awaits the injected IGovGateService fetching receipts, so
 * any failure surfaces to the scheduler.
 */
using System;
using System.Threading.Tasks;
using CrsWeb.Services.CRS.SOAP;
using Quartz;

namespace CrsWeb.Jobs
{
    public class GovGateJob : IJob
    {
        private readonly IGovGateService _govGateService;

        public GovGateJob(IGovGateService govGateService)
        {
            _govGateService = govGateService;
        }

        async public Task Execute(IJobExecutionContext context)
        {
            await _govGateService.GetReceiptsAsync();
        }
    }
}
