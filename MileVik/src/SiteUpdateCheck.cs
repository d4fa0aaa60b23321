/*
 * Result of an update check, carrying metadata when CheckAsync finds a newer version.
 */
namespace MileVik;

public enum SiteUpdateStatus { Current, Available, CatalogMissing }
public sealed record SiteUpdateCheck(SiteUpdateStatus Status, SiteUpdateMetadata? Update = null);
