/*
 * Hands out backend connections from one instance built lazily from the IoC container. Building it
 * reads IConnectionSettings and writes the static CoreUrl and SSL_PORT_OFFSET of the core
 * wrappers, so both are set once the first Instance access finishes. CreateCatalogue and
 * CreateCore check ServerAddress and resolve their connections from the container, while
 * CreateResolver builds its client here. The AsLoggedUser overloads log a core connection in, with
 * or without stats, run the caller's action on it and disconnect it in a finally block whether
 * login or the action throws.
 */
using Ralmetra.Api.Auth.Client;
using Ralmetra.Api.Auth.Interfaces;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Client.Http.Security;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Exceptions;

namespace Ralmetra.Mobile.Sync.Connection;

public class ConnectionFactory : IConnectionFactory
{
	public static IConnectionFactory Instance => Lazy.Value;

	private const int SslOffset = 363;
	private static readonly Lazy<IConnectionFactory> Lazy = new(() => new ConnectionFactory(IoCContainer.Instance));

	private ConnectionFactory(IContainer container)
	{
		_connectionSettings = container.Resolve<IConnectionSettings>();

		CoreWrapper.CoreUrl = AppConstants.CoreUrl;
		// These are static members of the wrapper types, so the values apply to every user of
		// those types, not only to connections made here.
		SslCoreWrapper.SSL_PORT_OFFSET = SslOffset;
	}

	public IExtendedCatalogueConnection CreateCatalogue()
	{
		this.LogDebug("CreateCatalogue started");
		if (string.IsNullOrEmpty(_connectionSettings.ServerAddress))
		{
			throw new ArgumentException("ServerAddress can't be empty");
		}

		this.LogDebug($"CreateCatalogue host={_connectionSettings.CatalogueServiceUrl} port={_connectionSettings.ServerPort}");

		// The settings are only checked and logged here; the returned connection is whatever the
		// container resolves.
		return IoCContainer.Instance.Resolve<IExtendedCatalogueConnection>();
	}

	public IExtendedCoreConnection CreateCore()
	{
		this.LogDebug("CreateCore started");

		if (string.IsNullOrEmpty(_connectionSettings.ServerAddress))
		{
			throw new ArgumentException("ServerAddress can't be empty");
		}

		this.LogDebug($"CreateCore host={_connectionSettings.ServerAddress} port={_connectionSettings.ServerPort}");

		return IoCContainer.Instance.Resolve<IExtendedCoreConnection>();
	}

	public IResolverApi CreateResolver()
	{
		this.LogDebug("CreateResolver started");

		// ResolverClientAParam and ResolverClientBParam are handed to WithBasicAuthentication as
		// its two arguments.
		return new ResolverClient(_connectionSettings.ResolverClientUrl,
				HttpHandlerFactory.CreateClient(HttpHandlerKind.ResolverApi))
				.WithBasicAuthentication(_connectionSettings.ResolverClientAParam, _connectionSettings.ResolverClientBParam);
	}

	public void AsLoggedUser(Action<ICoreConnection> doAction, bool sendStats)
	{
		var loginHandler = IoCContainer.Instance.Resolve<IConnectionLoginHandler>();
		// Created before the try block: if CreateCore throws for an empty ServerAddress there is
		// no connection, and the finally block never runs.
		var coreConnection = CreateCore();
		try
		{
			if (sendStats)
			{
				loginHandler.LoginWithStats(coreConnection);
			}
			else
			{
				loginHandler.LoginWithoutStats(coreConnection);
			}

			doAction(coreConnection);
		}
		finally
		{
			coreConnection.Disconnect();
		}
	}

	public T AsLoggedUser<T>(Func<ICoreConnection, T> doAction, bool sendStats)
	{
		// CreateCore runs before the overload's null checks, so an empty ServerAddress throws
		// ArgumentException even when doAction is null.
		return AsLoggedUser(doAction, CreateCore(), sendStats);
	}

	/// <summary>
	/// Once the null checks pass, the caller's connection is disconnected in every outcome, so it
	/// cannot be reused for a later call.
	/// </summary>
	public T AsLoggedUser<T>(Func<ICoreConnection, T> doAction, ICoreConnection connection,
		bool sendStats)
	{
		if (doAction == null)
		{
			throw new ArgumentNullException(nameof(doAction));
		}

		if (connection == null)
		{
			throw new ArgumentNullException(nameof(connection));
		}

		var loginHandler = IoCContainer.Instance.Resolve<IConnectionLoginHandler>();

		try
		{
			if (sendStats)
			{
				loginHandler.LoginWithStats(connection);
			}
			else
			{
				loginHandler.LoginWithoutStats(connection);
			}
			
			return doAction(connection);
		}
		finally
		{
			connection.Disconnect();
		}
	}

	private readonly IConnectionSettings _connectionSettings;
}
