/*
 * Declares how to create catalogue, core and resolver connections, and how to run an action
 * against an ICoreConnection through three AsLoggedUser overloads that take a sendStats flag.
 */
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Api.Auth.Interfaces;
using System;

namespace Ralmetra.Mobile.Sync.Connection;

public interface IConnectionFactory
{
    IExtendedCatalogueConnection CreateCatalogue();

    IExtendedCoreConnection CreateCore();

    IResolverApi CreateResolver();

    void AsLoggedUser(Action<ICoreConnection> doAction, bool sendStats);

    T AsLoggedUser<T>(Func<ICoreConnection, T> doAction, bool sendStats);

    /// <summary>
    /// Unlike the other two overloads, this one receives the connection to use.
    /// </summary>
    T AsLoggedUser<T>(Func<ICoreConnection, T> doAction, ICoreConnection connection, bool sendStats);
}
