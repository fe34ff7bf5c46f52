/*
 * Replacement sections, sent with the layout revision they were edited from.
 */
namespace ZaldeTro.Contracts;

public record ButtonLayoutUpdate(int BaseRevision, List<ButtonSection> Sections);
