/*
 * Immutable record bundling one language's declaration texts, compared by value.
 */
namespace TorleNix;

public sealed record DeclarationLanguage(
    string Code,
    string Name,
    string Title,
    string BodyTemplate,
    string InstructionsTitle,
    string Instructions
);
