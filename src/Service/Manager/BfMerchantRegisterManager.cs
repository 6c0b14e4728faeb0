/*
 * Builds merchant registration entities and changes them in memory without touching a repository,
 * so a change lasts only once the caller saves the entity. CreateAsync copies each argument onto a
 * new entity with the given id, and the two update methods overwrite either the contract number or
 * the card, bank and contact fields of an entity the caller has already loaded. Every method
 * finishes at once and returns a completed task.
 */
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Service.Manager;

/// <summary>
/// Makes a BaoFu merchant account row and changes its contract number and card; the caller saves.
/// </summary>
public class BfMerchantRegisterManager : DomainService
{
    /// <summary>
    /// Copies every argument unchanged with no checks, so null or empty values are stored as given;
    /// the id comes from the caller, so it must not already be in use.
    /// </summary>
    public Task<BfMerchantRegister> CreateAsync(Guid id, string memberId, string terminalId, int accType, string contractNo, string transSerialNo, string loginNo, string email, bool selfEmployed, string customerName, string aliasName, string certificateNo, string certificateType, string corporateName, string corporateCertType, string corporateCertId, string corporateMobile, string industryId, string contactName, string contactMobile, string cardNo, string bankName, string depositBankProvince, string depositBankCity, string depositBankName, string registerCapital, string cardUserName, string platformNo, string platformTerminalId) =>
        Task.FromResult(new BfMerchantRegister(id)
        {
            MemberId = memberId,
            TerminalId = terminalId,
            AccType = accType,
            ContractNo = contractNo,
            TransSerialNo = transSerialNo,
            LoginNo = loginNo,
            Email = email,
            SelfEmployed = selfEmployed,
            CustomerName = customerName,
            AliasName = aliasName,
            CertificateNo = certificateNo,
            CertificateType = certificateType,
            CorporateName = corporateName,
            CorporateCertType = corporateCertType,
            CorporateCertId = corporateCertId,
            CorporateMobile = corporateMobile,
            IndustryId = industryId,
            ContactName = contactName,
            ContactMobile = contactMobile,
            CardNo = cardNo,
            BankName = bankName,
            DepositBankProvince = depositBankProvince,
            DepositBankCity = depositBankCity,
            DepositBankName = depositBankName,
            RegisterCapital = registerCapital,
            CardUserName = cardUserName,
            PlatformNo = platformNo,
            PlatformTerminalId = platformTerminalId
        });

    /// <summary>
    /// Replaces only the contract number; register must not be null.
    /// </summary>
    public Task UpdateContractNoAsync(BfMerchantRegister register, string contractNo)
    {
        register.ContractNo = contractNo;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Overwrites all eight fields together, so a caller changing only the card number must still
    /// pass the current bank and contact values, or they are replaced with whatever is passed, null
    /// included.
    /// </summary>
    public Task UpdateCardInfoAsync(BfMerchantRegister register, string cardNo, string bankName, string depositBankProvince, string depositBankCity,
        string depositBankName, string contactName, string contactMobile, string corporateMobile)
    {
        register.CardNo = cardNo;
        register.BankName = bankName;
        register.DepositBankProvince = depositBankProvince;
        register.DepositBankCity = depositBankCity;
        register.DepositBankName = depositBankName;
        register.ContactName = contactName;
        register.ContactMobile = contactMobile;
        register.CorporateMobile = corporateMobile;
        return Task.CompletedTask;
    }
}
