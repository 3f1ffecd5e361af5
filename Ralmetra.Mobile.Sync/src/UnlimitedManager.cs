/*
 * Applies an unlimited-subscription response to local storage inside a Realm opened by the
 * factory, with one lock around the whole update. The stored info is reset when the response
 * reports a different state. Stored and incoming sequence numbers are then compared to decide
 * whether the words-read counter in app config is reset. The response is then written to the
 * unlimited-info repository, and the account settings are updated with the user name, the brand
 * and any external domains not already stored.
 */
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Mobile.Sync;

public class UnlimitedManager : IUnlimitedManager
{
    public static IUnlimitedManager Instance => Lazy.Value;

    /// <summary>
    /// Lock object that keeps calls to ProcessUnlimitedResponse on this instance from running at
    /// the same time.
    /// </summary>
    private readonly object _sync = new();

    private static readonly Lazy<IUnlimitedManager> Lazy = new(() => new UnlimitedManager(IoCContainer.Instance));

    private readonly IRealmFactory _realmFactory;

    private UnlimitedManager(IContainer container)
    {
        if (container == null)
        {
            throw new ArgumentNullException(nameof(container));
        }
        _realmFactory = container.Resolve<IRealmFactory>();
    }

    public void ProcessUnlimitedResponse(AbstractUnlimitedResponse unlimitedResponse)
    {
        lock (_sync)
        {
            // The realm is opened and used entirely while the lock is held.
            _realmFactory.WithRealm(realm => ProcessUnlimitedResponse(unlimitedResponse, realm));
        }
    }

    private void ProcessUnlimitedResponse(AbstractUnlimitedResponse unlimitedResponse, Realm realm)
    {
        this.LogDebug("ProcessUnlimitedResponse started");
        var unlimitedInfoRepo = IoCContainer.Instance.ResolveWithRealm<IUnlimitedInfoRepository>(realm);
        var settingsRepository = IoCContainer.Instance.ResolveWithRealm<ISettingsRepository>(realm);

        // Read before any reset, so the state and sequence checks below use what was stored before
        // this response.
        var currentInfo = unlimitedInfoRepo.GetCurrent();
        this.LogDebug(
            $"ProcessUnlimitedResponse current state={currentInfo.State} new state={unlimitedResponse.State}");
        this.LogDebug($"ProcessUnlimitedResponse unlimitedResponse.ErrorCode={unlimitedResponse.ErrorCode}");
        if (currentInfo.State != unlimitedResponse.State)
        {
            unlimitedInfoRepo.Reset();
        }

        // Runs only when a sequence number is stored. For example, stored 4 and incoming 5 resets
        // words read; stored 5 and incoming 5 changes nothing; stored 6 and incoming 5 only logs.
        currentInfo.SequenceNumber.MatchSome(seqNum =>
        {
            this.LogDebug(
                $"ProcessUnlimitedResponse seqNum={seqNum} unlimitedResponse.SequenceNumber={unlimitedResponse.SequenceNumber}");
            if (seqNum > unlimitedResponse.SequenceNumber)
            {
                this.LogDebug("ProcessUnlimitedResponse seqNum > unlimitedResponse.SequenceNumber");
                return;
            }

            if (seqNum < unlimitedResponse.SequenceNumber)
            {
                settingsRepository.AppConfig.ResetWordsRead();
                this.LogDebug("ProcessUnlimitedResponse reset words read");
            }
        });

        // Executes for every response, after the checks above.
        unlimitedInfoRepo.Update(unlimitedResponse);
        UpdateAccounts(unlimitedResponse, settingsRepository.AppConfig);
        this.LogDebug("UpdateUnlimitedState finished");
    }

    /// <summary>
    /// Works out which external domains from the response are new compared with stored accounts,
    /// then saves the accounts config.
    /// </summary>
    private void UpdateAccounts(AbstractUnlimitedResponse unlimitedResponse, IAppConfig appConfig)
    {
        this.LogDebug("UpdateAccounts started");
        // Falls back to the stored user name when the response has none.
        var ralmetraUserName = unlimitedResponse.RalmetraUserName ?? appConfig.RalmetraUserName.ValueOrDefault();
        var newExternalDomains = new List<Core.Comm.Domain>();
        // When the response has no external accounts list, newExternalDomains stays empty. For
        // example, stored domains A and B with response domains B and C gives only C.
        unlimitedResponse.ExternalAccounts.SomeNotNull().MatchSome(externalAccounts =>
        {
            var existingAccounts = appConfig.ExternalAccounts.ToList();
            this.LogDebug(
                $"UpdateAccounts existing accounts=[{string.Join(", ", existingAccounts)}]");
            var existingDomains = existingAccounts.Select(acc => acc.Domain);
            newExternalDomains = externalAccounts.Where(domain => !existingDomains.Contains(domain)).ToList();
        });
        this.LogDebug(
            $"UpdateAccounts ralmetraUserName={ralmetraUserName} brand={unlimitedResponse.Brand} " +
            $"newExternalDomains=[{string.Join(", ", newExternalDomains)}]");
        appConfig.SaveAccountsConfig(unlimitedResponse.RalmetraUserName, unlimitedResponse.Brand, newExternalDomains);
        this.LogDebug("UpdateAccounts finished");
    }
}
