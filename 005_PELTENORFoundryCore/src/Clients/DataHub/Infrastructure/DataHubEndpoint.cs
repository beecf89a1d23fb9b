/*
 * Holds a name, a Uri address and an encoding name; records compare by value.
 */
using System;

namespace PELTENOR.Foundry.Core.Clients.DataHub.Infrastructure;

public sealed record DataHubEndpoint(string Name, Uri Address, string EncodingName);
