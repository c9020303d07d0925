/*
 * Scopes for texture mapping: character, line, paragraph, or matching the aspect.
 */
namespace TMPro
{
    public enum TextureMappingOptions { Character, Line, Paragraph, MatchAspect };
}
