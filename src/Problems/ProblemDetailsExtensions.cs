/*
 * Reads and writes the 'code' entry of a problem's extensions.
 */
using Microsoft.AspNetCore.Mvc;

namespace Dalnonix.Cms.Service.V1.Problems;

internal static class ProblemDetailsExtensions
{
    private const string CodeKey = "code";

    public static bool HasProblemCode(this ProblemDetails problem) =>
        problem.Extensions.ContainsKey(CodeKey);

    /// <summary>
    /// Missing or non-string values read as the empty string.
    /// </summary>
    public static string ProblemCode(this ProblemDetails problem)
    {
        if (problem.Extensions.TryGetValue(CodeKey, out var codeObj)
            && codeObj is string code)
        {
            return code;
        }
        return string.Empty;
    }

    public static void ProblemCode(this ProblemDetails problem, string code)
    {
        // Null or empty codes remove the key instead of storing an empty value, so HasProblemCode
        // stays false.
        if (code is { Length: > 0 })
        {
            problem.Extensions[CodeKey] = code;
        }
        else
        {
            problem.Extensions.Remove(CodeKey);
        }
    }
}
