/*
 * Sets the distribution (referral) users on newly inserted order goods. A non-empty promotion code
 * is looked up through mystery codes joined with user relationships. Otherwise, a non-empty group
 * solitaire id credits that solitaire's distributor and records solitaire orders. If neither finds
 * a distributor, the buyer's own inviter chain is used. First and second distributor ids and the
 * distribution flag are written item by item through the total order manager, and any exception is
 * logged and reported as an empty result instead of "ok".
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application.Services;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Domain.Repositories;
using Volo.Abp;
using Volo.Abp.Users;
using Microsoft.Extensions.Logging;

using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.User;
using QuaviNia.XTime.Shop.Distribution;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Shop.Goods;

namespace QuaviNia.XTime.Shop.Order
{
    /// <summary>
    /// 电商订单
    /// </summary>
    public partial class ShopOrdersAppService : ApplicationService, IShopOrdersAppService
    {
        /// <summary>
        /// 插入指定电商订单的商品.内部处理
        /// </summary>
        /// <param name="siteCode"></param>
        /// <param name="orderId"></param>
        /// <param name="distributionUserCode"></param>
        /// <param name="groupSolitaireId"></param>
        /// <param name="insertShopOrderGoods"></param>
        /// <returns></returns>
        public async Task<string> InsertOrderGoodsHandleAsync(int siteCode, Guid orderId, string distributionUserCode, Guid groupSolitaireId, List<OrderGoods> insertShopOrderGoods, bool mysteryCodeEnable)
        {
            // Stays empty unless every step below completes, so callers can treat anything other
            // than "ok" as a failed distribution assignment.
            string result = string.Empty;
            try
            {
                // Both queryables are shared by the branches below; each LINQ query only runs when
                // FirstOrDefault is called on it.
                var mysteryCodesQuery = await _mysteryCodesRepository.GetQueryableAsync();
                var userRelationshipsQuery = await _userRelationshipsRepository.GetQueryableAsync();

                // Stays true until a promotion code or solitaire resolves to a distributor; while
                // true, the buyer's inviter chain is tried at the end.
                var bIsDefaultDistributionUser = true;

                //推广码订单处理
                if (distributionUserCode != string.Empty)
                {
                    // Pairs each mystery code with its owner's relationship rows, so the code
                    // lookup and the distributor status check happen in one query.
                    var query = from mysteryCodes in mysteryCodesQuery
                                join userRelationships in userRelationshipsQuery
                                on mysteryCodes.UserId equals userRelationships.UserId
                                select new { MysteryCodes = mysteryCodes, UserRelationships = userRelationships };
                    // Only relationships in Distribution status count, and the buyer can never be
                    // credited as their own distributor; with several matching rows,
                    // FirstOrDefault takes one without any ordering.
                    var distributionUser = query.Where(x => x.MysteryCodes.Code == distributionUserCode
                                && (int)x.UserRelationships.Status == (int)Site.DistributionStatus.Distribution
                                && x.UserRelationships.UserId != CurrentUser.Id)
                        .FirstOrDefault();
                    if (distributionUser != null)
                    {
                        // Cleared only on a match, so an unknown or ineligible code falls back to
                        // the inviter chain below.
                        bIsDefaultDistributionUser = false;

                        //1.QuaviNia.XTime.Shop.Order.OrderGoods分销用户设置
                        foreach (var item in insertShopOrderGoods)
                        {
                            // Every goods item is given the same first-level distributor and
                            // marked as a distribution sale.
                            await _totalOrderManager.UpdateShopOrderGoodsFirstDistributionUserId(item, distributionUser.UserRelationships.UserId);
                            await _totalOrderManager.UpdateShopOrderGoodsIsDistribution(item, true);
                        }

                        //2.是否有分销上级
                        if (distributionUser.UserRelationships.InviterId != Guid.Empty)
                        {
                            //3.分销上级
                            var secondDistributionUser = userRelationshipsQuery.Where(x => x.UserId == distributionUser.UserRelationships.InviterId && (int)x.Status == (int)Site.DistributionStatus.Distribution && x.UserId != CurrentUser.Id)
                                .OrderBy(x => x.Layer).FirstOrDefault();
                            // The second level is the first distributor's inviter, taking the row
                            // with the lowest Layer; if none qualifies, items keep only the
                            // first-level distributor.
                            if (secondDistributionUser != null)
                            {
                                //1.QuaviNia.XTime.Shop.Order.OrderGoods第二分销用户设置
                                foreach (var item in insertShopOrderGoods)
                                {
                                    await _totalOrderManager.UpdateShopOrderGoodsSecondDistributionUserId(item, secondDistributionUser.UserId);
                                }
                            }
                        }
                    }
                }
                //接龙处理
                else if (groupSolitaireId != Guid.Empty)
                {
                    var groupSolitaireQuery = await _groupSolitaireRepository.GetQueryableAsync();
                    var groupSolitaire = groupSolitaireQuery.FirstOrDefault(x => x.Id == groupSolitaireId);
                    // A missing solitaire, or one whose distributor is the buyer, is treated like
                    // no solitaire and falls through to the inviter chain.
                    if (groupSolitaire != null && groupSolitaire.DistributionUserId != CurrentUser.Id)
                    {
                        //现在只处理一级+二级
                        bIsDefaultDistributionUser = false;

                        // Records are collected per goods item and written in one batch after the
                        // loop.
                        List<GroupSolitaireOrder> insertGroupSolitaireOrders = new List<GroupSolitaireOrder>();
                        foreach (var item in insertShopOrderGoods)
                        {
                            //1.crm接龙分销订单记录
                            var groupSolitaireOrder = await _groupSolitaireOrderManager.CreateAsync(item.SiteCode, groupSolitaireId, item.OrderId, item.GoodsId, item.SKUId);
                            insertGroupSolitaireOrders.Add(groupSolitaireOrder);

                            //2.QuaviNia.XTime.Shop.Order.OrderGoods分销用户设置
                            await _totalOrderManager.UpdateShopOrderGoodsFirstDistributionUserId(item, groupSolitaire.DistributionUserId);
                            await _totalOrderManager.UpdateShopOrderGoodsIsDistribution(item, true);
                        }
                        // Runs after all items are updated; with an empty goods list the batch is
                        // empty and no item is touched.
                        await _groupSolitaireOrderRepository.InsertManyAsync(insertGroupSolitaireOrders);
                    }
                }

                //邀请码订单处理
                if (bIsDefaultDistributionUser)
                {
                    //1.是否有邀请上级
                    var firstDistributionUserRelationship = userRelationshipsQuery.
                        Where(x => x.UserId == CurrentUser.Id && x.InviterId != Guid.Empty && x.InviterId != CurrentUser.Id && (int)x.Status == (int)Site.DistributionStatus.Distribution)
                    .OrderBy(x => x.Layer)
                    .FirstOrDefault();

                    // Found only when the buyer has a Distribution-status row naming an inviter
                    // other than themselves, taking the row with the lowest Layer.
                    if (firstDistributionUserRelationship != null)
                    {
                        //邀请上级1
                        var firstInviteDistributionUser = userRelationshipsQuery.Where(x => (int)x.Status == (int)Site.DistributionStatus.Distribution && x.UserId == firstDistributionUserRelationship.InviterId && x.UserId != CurrentUser.Id)
                            .FirstOrDefault();

                        // The inviter must also have Distribution status and must not be the
                        // buyer, otherwise the order stays without distributors.
                        if (firstInviteDistributionUser != null)
                        {
                            //1.QuaviNia.XTime.Shop.Order.OrderGoods分销用户设置
                            foreach (var item in insertShopOrderGoods)
                            {
                                await _totalOrderManager.UpdateShopOrderGoodsFirstDistributionUserId(item, firstInviteDistributionUser.UserId);
                                await _totalOrderManager.UpdateShopOrderGoodsIsDistribution(item, true);
                            }

                            //2.是否有分销上级
                            if (firstInviteDistributionUser.InviterId != Guid.Empty)
                            {
                                //3.分销上级
                                var inviterDistributionUserRelationship = userRelationshipsQuery.Where(x => (int)x.Status == (int)Site.DistributionStatus.Distribution && x.UserId == firstInviteDistributionUser.InviterId && x.UserId != CurrentUser.Id)
                                    .OrderBy(x => x.Layer).FirstOrDefault();

                                // This is the inviter's own inviter, so a chain buyer → A → B
                                // credits A first-level and B second-level.
                                if (inviterDistributionUserRelationship != null)
                                {
                                    //1.QuaviNia.XTime.Shop.Order.OrderGoods第二分销用户设置
                                    foreach (var item in insertShopOrderGoods)
                                    {
                                        await _totalOrderManager.UpdateShopOrderGoodsSecondDistributionUserId(item, inviterDistributionUserRelationship.UserId);
                                    }
                                }
                            }
                        }
                    }
                }

                // Set only after all branches finish without throwing.
                result = "ok";
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; the caller only sees the empty result, and
                // updates made before the failure are not reverted here.
                _logger.LogError(ex, "电商订单,订单商品分销异常！");
            }

            return result;
        }
    }
}
