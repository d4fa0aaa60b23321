/*
 * A VIES check's outcome and, when present, the evidence of its HTTP and SOAP exchange;
 * ViesLogStore.CreateEntry copies both into one log line, with empty text where evidence is
 * absent.
 */
namespace TorleNix;

public sealed record ViesResult(
    ViesStatus Status,
    DateTimeOffset CheckedAt,
    string RequestDate,
    string Name,
    string Address,
    string Detail)
{
    public ViesExchangeEvidence? Evidence { get; init; }
}

public sealed record ViesExchangeEvidence(
    string LocalRequestId,
    string Endpoint,
    string HttpMethod,
    string SoapOperation,
    DateTimeOffset StartedAtUtc,
    DateTimeOffset CompletedAtUtc,
    int? HttpStatusCode,
    DateTimeOffset? ServerDateUtc,
    string RequestSha256,
    string ResponseSha256,
    string ResponseXml);
