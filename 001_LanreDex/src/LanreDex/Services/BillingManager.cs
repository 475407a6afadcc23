/*
 * Builds JavaScript snippets and a checkout address for a payment page shown in a web view.
 * GetStartScript can fill the card fields and press send, and it always ends by scrolling half a
 * window down. GetEventRegisterScript reports the page address and cancel clicks back through a
 * page-level Native function. GetPayLink appends a query string to the checkout endpoint.
 */
namespace LanreDex.Services
{
    public static class BillingManager
    {
        private const string ApiCheckoutUrl = "https://www.liqpay.ua/api/3/checkout";

        public static string GetStartScript(string card, string validity, string cvv)
        {
            // When card is null, no fields are filled and nothing is clicked, so only the scroll
            // snippet is returned.
            return (card != null ? GetAutocompleteScript(card, validity, cvv) : string.Empty) + GetEndingScript();
        }

        public static string GetAutocompleteScript(string card, string validity, string cvv)
        {
            // Each field is the first element with those class names, and the send click runs only
            // after all three values are set.
            return $@"
var card = document.getElementsByClassName('input card');
card[0].value='{card}';
var validity = document.getElementsByClassName('input input__validity');
validity[0].value='{validity}';
var cvv = document.getElementsByClassName('input card__cvv');
cvv[0].value='{cvv}';
" + GetConfirmScript();
        }

        public static string GetConfirmScript()
        {
            return $@"
var send = document.getElementsByClassName('button__send');
send[0].click();
";
        }

        public static string GetEndingScript()
        {
            return $@"
window.scrollTo(0, window.innerHeight / 2);
";
        }

        public static string GetEventRegisterScript()
        {
            // Doubled braces give literal braces here, and checkHref runs once at once and then
            // every 500 ms.
            return $@"
function checkHref()
{{
    Native('hrefCallback', window.location.href);
}};
setInterval(checkHref, 500);
checkHref();

function cancelPayment()
{{
    Native('cancelCallback', 'CancelBtn');
}};
document.querySelector('[el=""CancelPayment""]').onclick = () => {{ cancelPayment(); }}
";
        }

        public static string GetPayLink(string data)
        {
            return $@"{ApiCheckoutUrl}?{data}";
        }
    }
}
