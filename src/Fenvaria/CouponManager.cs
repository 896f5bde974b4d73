/*
 * Redeems coupon codes against a web service and keeps the redeemed codes in a Store. A two-state
 * machine guards the flow: IdleState accepts a "Redeem" trigger and pushes RedeemState.
 * RedeemState checks the local list, calls the service and parses its JSON reply, then either
 * records the code and raises redeemSuccess or raises redeemFailed, and pops itself back to idle.
 * Codes are trimmed and lower-cased before lookups, the list is stored under "Coupons.Codes" as
 * comma-terminated entries, and each optional payload is stored under "Coupons." plus the code.
 * The machine is built in Awake, so CanRedeem and Redeem need Awake to have run first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Fenvaria
{
    public class CouponManager : MonoBehaviour
    {

        [Header("Service")]
        public string serviceUrl = "http://codes.example/services/codes";

        [Header("Store")]
        public Store store;

		public string appId;

        /// <summary>
        /// Holds IdleState at the bottom; while a redemption is in flight, RedeemState sits above
        /// it.
        /// </summary>
        ObjectStateMachine<CouponManager> machine;

        public enum Error
        {
            Ok,
            WrongState,
            InvalidCode,
            AlreadyRedeemed,
            NetworkError,
            ServerError,
            Unknown,
            Expired,
        }
        /// <summary>
        /// Raised with the sanitized code and the payload string, which is null when the reply
        /// carries no string "payload".
        /// </summary>
        public event Action<string, string> redeemSuccess;
        /// <summary>
        /// Raised with the sanitized code and the reason, which comes either from the local
        /// duplicate check or from the service reply.
        /// </summary>
        public event Action<string, Error> redeemFailed;

        class IdleState : ObjectState<CouponManager>
        {
            /// <summary>
            /// Only "Redeem" is handled here, with args[0] as the code; any other trigger returns
            /// false so that lower states may see it.
            /// </summary>
            public override bool OnTrigger(string trigger, params object[] args)
            {
                if (trigger == "Redeem")
                {
                    var code = (string)args[0];
                    // Pushes RedeemState above idle. Until it exits, CanRedeem reports WrongState,
                    // and later triggers stop at RedeemState because its base OnTrigger returns
                    // true.
                    Enter(new RedeemState(code));
                    return true;
                }

                return false;
            }
        }
        class RedeemState : ObjectState<CouponManager>
        {
            public readonly string code;
            public RedeemState(string code)
            {
                this.code = code;
            }
            public override void OnEnter(object[] args)
            {
                // Repeats the duplicate check on entry, so the state reports AlreadyRedeemed
                // itself even when it is reached by a direct trigger.
                if (instance.HasCoupon(code))
                {
                    ReportErrorAndExit(Error.AlreadyRedeemed);
                    return;
                }

                // Escaping stops characters such as "/" or "?" in the code from changing the path;
                // for example, "a/b" is sent as "a%2Fb".
                string url = instance.serviceUrl + "/redeem/" + instance.appId + "/" + Uri.EscapeDataString(code);
                var www = new ProcedureWww(url, 5.0f);
                www.finished += HandleServiceRedeemFinished;
                www.Start();
            }

            void HandleServiceRedeemFinished(Procedure proc)
            {
                var www = proc as ProcedureWww;
                if (!www.success)
                {
                    ReportErrorAndExit(Error.NetworkError);
                    return;
                }

                var text = www.text;
                if (string.IsNullOrEmpty(text))
                {
                    ReportErrorAndExit(Error.ServerError);
                    return;
                }

                // Any reply that is not a JSON object, including an array, gives null here and is
                // treated as a server error.
                var response = (Json.Deserialize(text) as Dictionary<string, object>);
                if (response == null)
                {
                    ReportErrorAndExit(Error.ServerError);
                    return;
                }


                if (!response.ContainsKey("status"))
                {
                    ReportErrorAndExit(Error.ServerError);
                    return;
                }

                var status = response["status"] as string;
                if (status == null)
                {
                    ReportErrorAndExit(Error.ServerError);
                    return;
                }

                // Maps the reply's status: "unknown" and "expired" get their own errors, "success"
                // continues, and any other string is a server error.
                if (status == "unknown")
                {
                    ReportErrorAndExit(Error.Unknown);
                    return;
                }

                if (status == "expired")
                {
                    ReportErrorAndExit(Error.Expired);
                    return;
                }

                if (status != "success")
                {
                    ReportErrorAndExit(Error.ServerError);
                    return;
                }

                string payload = null;
                if (response.ContainsKey("payload"))
                {
                    payload = response["payload"] as string;
                }

                // Appends to the comma-terminated list; for example, "abc," becomes "abc,xyz,"
                // after redeeming "xyz". GetCoupons relies on this format.
                var codes = instance.store.Get<string>("Coupons.Codes", string.Empty);
                codes = codes + code + ",";
                instance.store.Set<string>("Coupons.Codes", codes);
                if (payload != null)
                {
                    instance.store.Set<string>("Coupons." + code, payload);
                }

                if (instance.redeemSuccess != null)
                {
                    instance.redeemSuccess(code, payload);
                }

                // Pops this state so the machine returns to idle; the value true is passed to
                // IdleState's OnResume.
                Exit(true);
            }

            void ReportErrorAndExit(Error error)
            {
                if (instance.redeemFailed != null)
                {
                    instance.redeemFailed(code, error);
                }
                // Every failure path in this state ends here, so the state always reports and then
                // pops back to idle.
                Exit(false);
            }
		}

		public bool IsValidCode(string code)
		{
			return true;
		}

		/// <summary>
		/// Checks run in order: wrong state, invalid code, already redeemed. The first failure is
		/// returned and nothing is triggered.
		/// </summary>
		public Error CanRedeem(string code)
		{
			if (machine.currentState as IdleState == null)
				return Error.WrongState;

			code = Sanitize(code);

			if (!IsValidCode(code))
				return Error.InvalidCode;

			if (HasCoupon(code))
				return Error.AlreadyRedeemed;

			return Error.Ok;
		}

		/// <summary>
		/// Returns Ok once the request has started, not when it succeeds; the outcome arrives later
		/// through redeemSuccess or redeemFailed.
		/// </summary>
		public Error Redeem(string code)
		{
			code = Sanitize(code);
            var error = CanRedeem(code);
            if (error != Error.Ok)
                return error;

            machine.Trigger("Redeem", code);
            return Error.Ok;

		}

		/// <summary>
		/// Normalizes codes so that "  AbC " and "abc" match; a null code throws from Trim.
		/// </summary>
		public string Sanitize(string code)
        {
            var s = code.Trim();
            s = s.ToLowerInvariant();
            return s;
        }
        
        /// <summary>
        /// Returns an empty array when nothing is stored. The empty entry after the trailing comma
        /// is dropped, so "abc,def," gives two codes.
        /// </summary>
        public string[] GetCoupons()
        {
            var s = store.Get<string>("Coupons.Codes", null);
            if (string.IsNullOrEmpty(s))
            {
                return new string[0];
            }

            return s.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }

        public bool HasCoupon(string code)
        {
            code = Sanitize(code);
            var coupons = GetCoupons();
            if (coupons.Length == 0)
            {
                return false;
            }

            foreach (var c in coupons)
            {
                if (c == code)
                {
                    return true;
                }
            }

            return false;
        }

        public string GetPayload(string code)
        {
            code = Sanitize(code);
            if (!HasCoupon(code))
            {
                return null;
            }

            var payload = store.Get<string>("Coupons." + code, null);
            return payload;
        }

        /// <summary>
        /// Uses the code exactly as passed, without Sanitize, so callers must supply the stored
        /// lower-case form.
        /// </summary>
        public bool RemovePayload(string code)
        {
            return store.Remove("Coupons." + code);
        }

        /// <summary>
        /// Removes the payload, then rewrites the list without this code in the same
        /// comma-terminated format; returns false if the code was never redeemed.
        /// </summary>
        public bool ConsumeCoupon(string code)
        {
            code = Sanitize(code);
            if (!HasCoupon(code))
            {
                return false;
            }

            RemovePayload(code);

            List<string> coupons = new List<string>(GetCoupons());
            coupons.Remove(code);
            string s = string.Empty;
            foreach (var c in coupons)
            {
                s = s + c + ",";
            }

            store.Set<string>("Coupons.Codes", s);
            return true;
        }

        /// <summary>
        /// Clears each payload first, while the list still names them, and then drops the list
        /// itself.
        /// </summary>
        public void ConsumeAllCoupons()
        {
            foreach (string code in this.GetCoupons())
            {
                this.RemovePayload(code);
            }
            store.Remove("Coupons.Codes");
        }

        void Awake()
        {
			// Must run before any Redeem or CanRedeem call, because both read currentState.
			machine = new ObjectStateMachine<CouponManager>(this);
            machine.Enter(new IdleState());
        }

        void Start()
        {
        }

        void Update()
        {
        }
    }
}
