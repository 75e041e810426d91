namespace SyteVel.Services.Domain.Security
{
    public class UserClaims
    {
        public string UserFullName { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
