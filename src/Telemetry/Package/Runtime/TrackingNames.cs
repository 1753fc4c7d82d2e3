using UnityEngine;

namespace Fidelity.Telemetry
{
    /* Standard names for events and parameters.
     * Using these names wherever applicable lets analytics reports use shared logic
     * across multiple products. Events and parameters not defined here should have
     * a new name (defined in the product) which should be a singular verb. */
    public static class TrackingNames
    {
        /* Events */

        /* Add payment details to the cart */
        public const string eventAddPaymentInfo = "add_payment_info";

        /* Add content to the cart for purchase */
        public const string eventAddToCart = "add_to_cart";

        /* Add content to the wish list */
        public const string eventAddToWishlist = "add_to_wishlist";
        /// <summary>
        /// These strings are sent verbatim as event names. Changing a value means reports keyed on
        /// the old name stop matching, so add a new constant instead.
        /// </summary>
        public const string eventAppOpen = "app_open"; //premade existing events for analytics https://support.google.com/firebase/answer/6317485
        /// <summary>
        /// Checkout started.
        /// </summary>
        public const string eventBeginCheckout = "begin_checkout";
        /// <summary>
        /// Campaign or marketing details, described with parameterCampaign, parameterSource and
        /// parameterMedium.
        /// </summary>
        public const string eventCampaignDetails = "campaign_details";
        /// <summary>
        /// A checkout step reached, described with parameterCheckoutStep and
        /// parameterCheckoutOption.
        /// </summary>
        public const string eventCheckoutProgress = "checkout_progress";
        /// <summary>
        /// Virtual currency gained. Amount goes in parameterValue and the currency in
        /// parameterVirtualCurrencyName.
        /// </summary>
        public const string eventEarnVirtualCurrency = "earn_virtual_currency";
        /// <summary>
        /// Completed purchase, e.g. with parameterCurrency, parameterValue and
        /// parameterTransactionId.
        /// </summary>
        public const string eventEcommercePurchase = "ecommerce_purchase";
        /// <summary>
        /// A lead generated.
        /// </summary>
        public const string eventGenerateLead = "generate_lead";
        /// <summary>
        /// A group joined, identified by parameterGroupId.
        /// </summary>
        public const string eventJoinGroup = "join_group";
        /// <summary>
        /// A new level reached.
        /// </summary>
        public const string eventLevelUp = "level_up";
        /// <summary>
        /// User logged in.
        /// </summary>
        public const string eventLogin = "login";
        /// <summary>
        /// Score posted, with the score in parameterScore.
        /// </summary>
        public const string eventPostScore = "post_score";
        /// <summary>
        /// Offer presented to the user.
        /// </summary>
        public const string eventPresentOffer = "present_offer";
        /// <summary>
        /// A purchase refunded, identified by parameterTransactionId.
        /// </summary>
        public const string eventPurchaseRefund = "purchase_refund";

        /* Remove from cart */
        public const string eventRemoveFromCart = "remove_from_cart";

        /* Perform a search */
        public const string eventSearch = "search";

        /* Select an item from a list or collection */
        public const string eventSelectContent = "select_content";

        /* Shipping tier or other pre-cart checkout details */
        public const string eventSetCheckoutOption = "set_checkout_option";
        /// <summary>
        /// Content shared.
        /// </summary>
        public const string eventShare = "share";
        /// <summary>
        /// Account created, with the method in parameterSignUpMethod.
        /// </summary>
        public const string eventSignUp = "sign_up";
        /// <summary>
        /// Virtual currency spent. Amount goes in parameterValue and the currency in
        /// parameterVirtualCurrencyName.
        /// </summary>
        public const string eventSpendVirtualCurrency = "spend_virtual_currency";
        /// <summary>
        /// Tutorial started.
        /// </summary>
        public const string eventTutorialBegin = "tutorial_begin";
        /// <summary>
        /// Tutorial finished.
        /// </summary>
        public const string eventTutorialComplete = "tutorial_complete";
        /// <summary>
        /// Achievement unlocked, identified by parameterAchievementId.
        /// </summary>
        public const string eventUnlockAchievement = "unlock_achievement";

        /* View an item */
        public const string eventViewItem = "view_item";

        /* View an item list or category */
        public const string eventViewItemList = "view_item_list";
        /// <summary>
        /// Search results shown, with the query in parameterSearchTerm.
        /// </summary>
        public const string eventViewSearchResults = "view_search_results";
        /// <summary>
        /// Not part of the shared standard set, but it follows the same lower-case, underscore
        /// naming as the rest.
        /// </summary>
        public const string eventOpenSteamLinkPC = "open_steam_link_pcedition";

        /* Parameters */

        /* ID of an achievement related to an event, e.g. `earn_virtual_currency` */
        public const string parameterAchievementId = "achievement_id";

        /* Ad network click ID */
        public const string parameterAdNetworkClickID = "aclid";

        /* Shop or brick and mortar and location where transaction took place */
        public const string parameterAffiliation = "affiliation";

        /* Current campaign or marketing tracking label */
        public const string parameterCampaign = "campaign";

        /* Game character */
        public const string parameterCharacter = "character";

        /* Social network, brand ambassador, sales agent, etc. */
        public const string parameterCheckoutOption = "checkout_option";

        /* Step in the chcekout process */
        public const string parameterCheckoutStep = "checkout_step";

        /* Arbitrary string, e.g. the type of item being viewed or the type of search performed when
         * reporting the `view_item_list` or `select_content` events. */
        public const string parameterContent = "content";

        /* Category of the content associated with an event. This can represent in-app events (e.g. a
         * workout type), media events (e.g. a movie genre) or document events (e.g. a recipe type). */
        public const string parameterContentType = "content_type";

        /* Discount code associated with the event */
        public const string parameterCoupon = "coupon";

        /* Custom parameter */
        public const string parameterCP1 = "cp1";

        /* Name of the advertisement image */
        public const string parameterCreativeName = "creative_name";

        /* Placement of the visual (e.g. place in list, postion on screen) */
        public const string parameterCreativeSlot = "creative_slot";

        /* Currency of the transaction in 3 letter code ISO 4217 format */
        public const string parameterCurrency = "currency";

        /* Travel destination */
        public const string parameterDestination = "destination";

        /* Last date associated with an event in YYYY-MM-DD format (e.g. checkout date, travel end date) */
        public const string parameterEndDate = "end_date";

        /* Travel vehicle identifier */
        public const string parameterFlightNumber = "flight_number";
        /// <summary>
        /// ID of the group, used with `join_group`.
        /// </summary>
        public const string parameterGroupId = "group_id";

        /* E-commerce item brand */
        public const string parameterItemBrand = "item_brand";

        /* E-commerce item category */
        public const string parameterItemCategory = "item_category";

        /* E-commerce item ID */
        public const string parameterItemId = "item_id";

        /* Name of the content list associated with the events `view_item_list` or `select_content` */
        public const string parameterItemList = "item_list";

        /* E-commerce item location ID, e.g. physical store where transaction took place */
        public const string parameterItemLocationId = "item_location_id";

        /* E-commerce item name */
        public const string parameterItemName = "item_name";

        /* E-commerce item variant, e.g. value of a T-shirt color parameter */
        public const string parameterItemVariant = "item_variant";

        /* Game level */
        public const string parameterLevel = "level";

        /* E-commerce physical location, e.g. physical store where transaction took place */
        public const string parameterLocation = "location";

        /* Marketing medium (e.g. Adwords type, cost per click etc.) */
        public const string parameterMedium = "medium";

        /* Hotel booking parameter */
        public const string parameterNumberOfNights = "number_of_nights";

        /* Travel booking parameter */
        public const string parameterNumberOfPassengers = "number_of_passengers";

        /* Hotel booking parameter */
        public const string parameterNumberOfRooms = "number_of_rooms";

        /* Travel origin */
        public const string parameterOrigin = "origin";

        /* Item price */
        public const string parameterPrice = "price";

        /* Item quantity */
        public const string parameterQuantity = "quantity";

        /* Game score. Used with `post_score`, but also sometimes suitable for parameter `value` */
        public const string parameterScore = "score";
        /// <summary>
        /// Text searched for, used with `search` and `view_search_results`.
        /// </summary>
        public const string parameterSearchTerm = "search_term";

        /* Cost of shipping (delivery and handling) */
        public const string parameterShipping = "shipping";

        /* Sign up method, e.g. email, Facebook, Google etc. */
        public const string parameterSignUpMethod = "sign_up_method";

        /* Marketing source (network where ad was bought, site where a link was shared etc.) */
        public const string parameterSource = "source";

        /* First date associated with an event in YYYY-MM-DD format (e.g. checkin date, travel beginning date) */
        public const string parameterStartDate = "start_date";

        /* Tax cost */
        public const string parameterTax = "tax";

        /* Marketing keyword for paid search campaign - set up automatically in Firebase, no need to use manually */
        public const string parameterTerm = "term";

        /* E-commerce transaction ID */
        public const string parameterTransactionId = "transaction_id";

        /* Travel class */
        public const string parameterTravelClass = "travel_class";

        /* Parameter for floating point valued events such as `earn_virtual_currency` and `spend_virtual_currency` */
        public const string parameterValue = "value";

        /// <summary>
        /// Name of the virtual currency, used with `earn_virtual_currency` and
        /// `spend_virtual_currency`.
        /// </summary>
        public const string parameterVirtualCurrencyName = "virtual_currency_name";

        /* User properties */

        /* User sign up method, e.g. email, Facebook, Google etc. */
        public const string userPropertySignUpMethod = "sign_up_method";
    }
}
