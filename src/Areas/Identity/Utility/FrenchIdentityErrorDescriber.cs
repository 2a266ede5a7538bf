/*
 * Gives ASP.NET Core Identity French messages for its validation and user-store errors by
 * overriding the base describer's factory methods. Each method returns an IdentityError whose Code
 * is the method's own name, taken with nameof, so code that matches on error codes keeps working
 * and only the Description is translated. Any error not overridden here keeps the base class's
 * wording.
 */
using Microsoft.AspNetCore.Identity;

namespace TorriLix.UI.Areas.Identity.Utility
{
    /// <summary>
    /// Identity calls these methods when a check fails. The class itself holds no state and builds
    /// a fresh error on each call.
    /// </summary>
    public class FrenchIdentityErrorDescriber : IdentityErrorDescriber
    {
        public override IdentityError DefaultError()
        {
            return new IdentityError
            {
                Code = nameof(DefaultError),
                Description = "Une erreur inconnue est survenue."
            };
        }

        /// <summary>
        /// The rejected user name is placed between single quotes in the message. A null name
        /// interpolates as nothing, which shows as ''.
        /// </summary>
        public override IdentityError DuplicateUserName(string userName)
        {
            return new IdentityError
            {
                Code = nameof(DuplicateUserName),
                Description = $"Le nom d'utilisateur '{userName}' existe déjà."
            };
        }

        public override IdentityError DuplicateEmail(string email)
        {
            return new IdentityError
            {
                Code = nameof(DuplicateEmail),
                Description = $"L'adresse courriel '{email}' est déjà utilisée."
            };
        }

        /// <summary>
        /// length is the minimum the password validator was configured with, so 8 produces "au
        /// moins 8 caractères".
        /// </summary>
        public override IdentityError PasswordTooShort(int length)
        {
            return new IdentityError
            {
                Code = nameof(PasswordTooShort),
                Description = $"Le mot de passe doit contenir au moins {length} caractères."
            };
        }

        public override IdentityError PasswordRequiresNonAlphanumeric()
        {
            return new IdentityError
            {
                Code = nameof(PasswordRequiresNonAlphanumeric),
                Description = "Le mot de passe doit contenir au moins un caractère spécial."
            };
        }

        public override IdentityError PasswordRequiresDigit()
        {
            return new IdentityError
            {
                Code = nameof(PasswordRequiresDigit),
                Description = "Le mot de passe doit contenir au moins un chiffre."
            };
        }

        public override IdentityError PasswordRequiresUpper()
        {
            return new IdentityError
            {
                Code = nameof(PasswordRequiresUpper),
                Description = "Le mot de passe doit contenir au moins une lettre majuscule."
            };
        }
    }
}
