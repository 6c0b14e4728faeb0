/*
 * Carries the review status an admin sets on a withdrawal, and the success flag returned.
 */
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.User.Dto.Admin;

public class UserWithdrawalExamineRequestDto
{
    public UserWithdrawalExamineStatus Status { get; set; }
}

public class UserWithdrawalExamineResponseDto
{
    public bool Result { get; set; }
}
