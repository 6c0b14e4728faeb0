/*
 * Builds and edits total-order invoices in memory only. CreateAsync fills the order, amount,
 * status and buyer fields, then passes the title and company details to UpdateAsync, so creation
 * and later edits set those fields through one path. All methods finish synchronously.
 */
using QuaviNia.XTime.Common.Enum.Invoice;
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Makes and changes the invoices of total orders; the caller saves them through ITotalOrderInvoicesRepository.
/// </summary>
public class TotalOrderInvoicesManager : DomainService
{
    public async Task<TotalOrderInvoices> CreateAsync(string siteCode, string channelCode, Guid totalOrderId, string totalNo, decimal totalPayMoney, decimal invoiceAmount,
        InvoiceStatus invoiceStatus, InvoiceType invoiceType, TaxInvoiceType taxInvoiceType, InvoiceTitleType invoiceTitleType, string title, string taxpayerNo,
        string openingBank, string bankAccount, string companyAddress, string companyMoblie, string remark, string email, Guid userId, string userName)
    {
        // CreateTime takes local server time. The title and company fields are left for
        // UpdateAsync below.
        var invoice = new TotalOrderInvoices
        {
            SiteCode = siteCode,
            ChannelCode = channelCode,
            TotalOrderId = totalOrderId,
            TotalNo = totalNo,
            TotalPayMoney = totalPayMoney,
            InvoiceAmount = invoiceAmount,
            InvoiceStatus = invoiceStatus,
            InvoiceType = invoiceType,
            TaxInvoiceType = taxInvoiceType,
            UserId = userId,
            UserName = userName,
            CreateTime = DateTime.Now
        };
        // Awaited before returning, so the invoice handed back already carries its title details.
        await UpdateAsync(invoice, invoiceTitleType, title, taxpayerNo, openingBank, bankAccount, companyAddress, companyMoblie, remark, email);
        return invoice;
    }

    /// <summary>
    /// Overwrites all nine title fields at once, null or empty values included. Amounts, status and
    /// owner are left untouched.
    /// </summary>
    public Task UpdateAsync(TotalOrderInvoices invoice, InvoiceTitleType invoiceTitleType, string title, string taxpayerNo, string openingBank, string bankAccount,
        string companyAddress, string companyMoblie, string remark, string email)
    {
        invoice.InvoiceTitleType = invoiceTitleType;
        invoice.Title = title;
        invoice.TaxpayerNo = taxpayerNo;
        invoice.OpeningBank = openingBank;
        invoice.BankAccount = bankAccount;
        invoice.CompanyAddress = companyAddress;
        invoice.CompanyMoblie = companyMoblie;
        invoice.Remark = remark;
        invoice.Email = email;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the status changes. No transition between states is checked.
    /// </summary>
    public Task UpdateInvoiceStatus(TotalOrderInvoices invoice, InvoiceStatus invoiceStatus)
    {
        invoice.InvoiceStatus = invoiceStatus;
        return Task.CompletedTask;
    }
}
