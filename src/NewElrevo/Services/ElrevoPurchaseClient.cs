/*
 * Purchase operations backed by per-type subscription records held by the subscriptions view
 * model. Each purchase first checks the record and returns true without a request if the id is
 * already purchased. Otherwise it posts a JSON body to a billing endpoint and, on success, marks
 * the id as used so later checks skip the request. A server-reported error throws, while an
 * unsuccessful response returns false.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Lunacy.Auth;
using Lunacy.Base;
using Lunacy.License;
using Lunacy.Services;
using Lunacy.ViewModels;
using Velvotro.Auth;
using NewElrevo.ViewModels.Subscriptions;

namespace NewElrevo.Services
{
    public class ElrevoPurchaseClient : IPurchaseClient
    {
        private readonly ICommonApiClient _commonApiClient;
        /// <summary>
        /// Shared fallback used whenever the view model has no subscription of the requested type,
        /// so lookups never yield null.
        /// </summary>
        private readonly SubscriptionBase _empty = new EmptySubscription();

        public ElrevoPurchaseClient(ICommonApiClient commonApiClient) => _commonApiClient = commonApiClient;

        /// <summary>
        /// Resolved on every call rather than cached, so it follows the view model's current
        /// subscriptions.
        /// </summary>
        private SubscriptionBase GetSubscription(SubscriptionType subscriptionType)
            => IoC.Get<ElrevoSubscriptionsViewModel>().GetSubscription(subscriptionType) ?? _empty;

        public Task RestorePurchases(SubscriptionType subscriptionType)
            => GetSubscription(subscriptionType).RefreshPurchasedList();

        public bool HasPurchase(SubscriptionType subscriptionType, string id)
            => GetSubscription(subscriptionType).HasPurchase(id);

        /// <summary>
        /// The license check runs first and short-circuits, so the subscription is consulted only
        /// while the assets license is active.
        /// </summary>
        public bool CanPurchase(SubscriptionType subscriptionType, string id)
            => IoC.Get<ILicenseService>().AssetsLicense.Active && GetSubscription(subscriptionType).CanUse(id);

        public async Task<bool> PurchaseIcon(string id, string size)
        {
            // A null or empty id throws before any lookup or request is made.
            if (string.IsNullOrEmpty(id))
                throw new NullReferenceException("id");

            var subscriptionData = GetSubscription(SubscriptionType.Icons8Icons);
            if (subscriptionData.HasPurchase(id))
                return true;

            // Property names come from the anonymous type. For example, id "abc" and size "64"
            // give {"id":"abc","format":"svg","size":"64"}.
            var jsonParams = JsonSerializer.Serialize(new { id, format = "svg", size = size });
            // Passes CancellationToken.None, so callers cannot cancel the request.
            var isSuccessful = await Billing("https://billing.example/api/resources/v1/icon/download", jsonParams, CancellationToken.None);

            if (!isSuccessful)
                return false;

            // Recorded only after the server confirms, so a failed or throwing request leaves the
            // record untouched.
            subscriptionData.Use(id);
            return true;
        }
        
        public async Task<bool> PurchasePhoto(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new NullReferenceException("id");

            var subscriptionData = GetSubscription(SubscriptionType.Icons8Photos);
            if (subscriptionData.HasPurchase(id))
                return true;

            var jsonParams = JsonSerializer.Serialize(new { id, quality = "hi-res" });

            var isSuccessful = await Billing("https://api.example/billing/v1/resources/photo/download", jsonParams, CancellationToken.None);

            if (!isSuccessful)
                return false;

            subscriptionData.Use(id);
            return true;
        }

        public async Task<bool> PurchaseIllustration(string id)
        {
            if (string.IsNullOrEmpty(id))
                throw new NullReferenceException("id");

            var subscriptionData = GetSubscription(SubscriptionType.Illustrations);
            if (subscriptionData.HasPurchase(id))
                return true;

            var jsonParams = JsonSerializer.Serialize(new { id, format = "svg" });
            var isSuccessful = await Billing("https://api.example/billing/v1/resources/illustration/download", jsonParams, CancellationToken.None);

            if (!isSuccessful)
                return false;

            subscriptionData.Use(id);
            return true;
        }

        public Task<bool> PurchaseTemplate(string id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Posts the JSON through the builder's TryAddAuthorization step. A null response, or one
        /// with a non-empty Error, throws with that text; otherwise Success is the result.
        /// </summary>
        private async Task<bool> Billing(string url, string jsonParams, CancellationToken token)
        {
            var jsonContent = new StringContent(jsonParams, Encoding.UTF8, "application/json");

            var requestData = new HttpRequestMessageBuilder(HttpMethod.Post, url)
                .AddContent(jsonContent)
                .TryAddAuthorization()
                .Build();

            var response = await _commonApiClient.GetData<Icons8ResponseBase>(requestData, Icons8AuthJsonContext.Default.Icons8ResponseBase, token);
            if (response == null || !string.IsNullOrEmpty(response.Error))
                throw new Exception(response == null ? "Response is null" : response.Error);

            return response.Success;
        }
    }
}
