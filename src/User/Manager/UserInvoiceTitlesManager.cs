/*
 * Builds and edits UserInvoiceTitles in memory for the invoice title service. Nothing here touches
 * the repository, and each returned task is already complete. Create and update share one setter
 * for the title's descriptive fields and its default flag. Site, owner, tax invoice type and
 * CreateTime are set only at creation.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.User.Manager;

/// <summary>
/// Makes and changes invoice titles in memory; the caller saves them through IUserInvoiceTitlesRepository.
/// </summary>
public class UserInvoiceTitlesManager : DomainService
{
    /// <summary>
    /// TaxInvoiceType is assigned only here, so an existing title keeps its tax invoice type
    /// through any update.
    /// </summary>
    public Task<UserInvoiceTitles> CreateAsync(string siteCode, Guid userId, TaxInvoiceType taxInvoiceType, InvoiceTitleType invoiceTitleType, string title, string taxpayerNo, string openingBank, string bankAccount, string companyAddress, string companyMoblie, bool isDefault)
    {
        var userInvoiceTitles = new UserInvoiceTitles
        {
            SiteCode = siteCode,
            UserId = userId,
            TaxInvoiceType = taxInvoiceType,
            CreateTime = DateTime.Now
        };
        SetFields(userInvoiceTitles, invoiceTitleType, title, taxpayerNo, openingBank, bankAccount, companyAddress, companyMoblie, isDefault);
        return Task.FromResult(userInvoiceTitles);
    }

    /// <summary>
    /// Overwrites every descriptive field, so fields that are not meant to change must be passed
    /// with their current values.
    /// </summary>
    public Task UpdateAsync(UserInvoiceTitles userInvoiceTitles, InvoiceTitleType invoiceTitleType, string title, string taxpayerNo, string openingBank, string bankAccount, string companyAddress, string companyMoblie, bool isDefault)
    {
        SetFields(userInvoiceTitles, invoiceTitleType, title, taxpayerNo, openingBank, bankAccount, companyAddress, companyMoblie, isDefault);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Flips only this title's flag; making one title the default does not clear the flag on any
    /// other title.
    /// </summary>
    public Task SetDefaultTitle(UserInvoiceTitles userInvoiceTitles, bool isDefault)
    {
        userInvoiceTitles.IsDefault = isDefault;
        return Task.CompletedTask;
    }

    private static void SetFields(UserInvoiceTitles userInvoiceTitles, InvoiceTitleType invoiceTitleType, string title, string taxpayerNo, string openingBank, string bankAccount, string companyAddress, string companyMoblie, bool isDefault)
    {
        userInvoiceTitles.InvoiceTitleType = invoiceTitleType;
        userInvoiceTitles.Title = title;
        userInvoiceTitles.TaxpayerNo = taxpayerNo;
        userInvoiceTitles.OpeningBank = openingBank;
        userInvoiceTitles.BankAccount = bankAccount;
        userInvoiceTitles.CompanyAddress = companyAddress;
        userInvoiceTitles.CompanyMoblie = companyMoblie;
        userInvoiceTitles.IsDefault = isDefault;
    }
}
