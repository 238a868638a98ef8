/*
 * Immutable result of a validation, with an optional message that is null by default.
 */
namespace Application.Common.Models;

public record ValidationResult(bool Success, string? Message = null);
