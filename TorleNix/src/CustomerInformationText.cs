namespace TorleNix;

/// <summary>
/// Immutable customer information text in one language.
/// </summary>
public sealed record CustomerInformationText(
    string Language,
    string Title,
    string Intro,
    string Purpose,
    string Check,
    string Return
);
