/*
 * Holds the login form: Name and Password are required and fail validation with their own messages
 * when empty, and Password is marked for masked input.
 */
using System.ComponentModel.DataAnnotations;

namespace WebPAv2.Models
{
    public class LoginViewModel
    {
        [Required(ErrorMessage = "Введите имя пользователя")]
        [Display(Name = "Пользователь")]
        public string Name { get; set; }

        [Required(ErrorMessage = "Введите пароль")]
        [DataType(DataType.Password)]
        [Display(Name = "Пароль")]
        public string Password { get; set; }

        [Display(Name = "Запомнить меня")]
        public bool remember { get; set; }
    }
}
