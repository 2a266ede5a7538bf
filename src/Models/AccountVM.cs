/*
 * Form and display models for the password prompt, user administration and the error page. The
 * Required messages and Display labels are French user text used by model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace TorriLix.UI.Models
{
    public class AuthenticationVM
    {
        [Required(ErrorMessage = "Le mot de passe est requis.")]
        [DataType(DataType.Password)]
        [Display(Name = "Mot de passe")]
        public string? Password { get; set; }
        /// <summary>
        /// Bound by name from the returnUrl and authSrc route values that
        /// SessionAuthenticationAttribute puts on its redirect.
        /// </summary>
        public string? ReturnUrl { get; set; }
        public string? AuthSrc { get; set; }
    }

    public class UserAdminVM
    {
        public string? Id { get; set; }
        public string? UserName { get; set; }
    }

    public class CreateUserVM
    {
        [Required(ErrorMessage = "Le nom d'utilisateur est requis.")]
        [Display(Name = "Nom d'utilisateur")]
        public string? UserName { get; set; }

        [Required(ErrorMessage = "Le mot de passe est requis.")]
        [DataType(DataType.Password)]
        [Display(Name = "Mot de passe")]
        public string? Password { get; set; }
    }

    public class ChangePasswordVM
    {
        /// <summary>
        /// Identity user id, a string; required so the change targets a known user.
        /// </summary>
        [Required]
        public string? Id { get; set; }
        public string? UserName { get; set; }

        [Required(ErrorMessage = "Le mot de passe est requis.")]
        [DataType(DataType.Password)]
        [Display(Name = "Nouveau mot de passe")]
        public string? Password { get; set; }
    }

    public class ErrorViewModelVM
    {
        public string? RequestId { get; set; }
        /// <summary>
        /// True for any non-empty RequestId; null and empty hide it.
        /// </summary>
        public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
    }
}
