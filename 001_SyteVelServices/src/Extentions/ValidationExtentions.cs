/*
 * Runs a FluentValidation validator and throws its ValidationException when the instance fails.
 * ExtensaoDaException maps that exception to HTTP 400. The ApplyTo overload passes the enum
 * member's name as the rule set name, so enum members must match the rule set names in the
 * validators.
 */
using FluentValidation;
using SyteVel.Services.Domain.Enums;

namespace SyteVel.Services.Extentions
{
    public static class ValidationExtentions
    {
        public static void ValidateAndThrowIfNeeded<T>(this IValidator<T> validator, T instance)
        {
            var result = validator.Validate(instance);
            if (!result.IsValid)
            {
                // All failures are thrown together in one exception, not just the first.
                throw new ValidationException(result.Errors);
            }
        }

        public static void ValidateAndThrowIfNeeded<T>(this IValidator<T> validator, T instance, ApplyTo ruleSet)
        {
            // For example, a member named Insert selects the rule set "Insert".
            validator.ValidateAndThrowIfNeeded(instance, ruleSet.ToString());
        }

        public static void ValidateAndThrowIfNeeded<T>(this IValidator<T> validator, T instance, string ruleSet)
        {
            var result = validator.Validate(instance, options =>
            {
                // Rules outside any rule set run too, so common rules apply alongside the named
                // set.
                options.IncludeRulesNotInRuleSet();
                options.IncludeRuleSets(ruleSet.ToString());
            });

            if (!result.IsValid)
            {
                throw new ValidationException(result.Errors);
            }
        }
    }
}
