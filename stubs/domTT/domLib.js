// Stand-in for the domLib browser library that domTT builds on (not served by any registry here):
// only the browser flags the web app's scripts read.
var domLib_userAgent = navigator.userAgent.toLowerCase();
var domLib_isOpera = domLib_userAgent.indexOf('opera') != -1;
var domLib_isSafari = domLib_userAgent.indexOf('safari') != -1 || domLib_userAgent.indexOf('applewebkit') != -1;
var domLib_isGecko = !domLib_isSafari && domLib_userAgent.indexOf('gecko') != -1;
var domLib_isIE = !domLib_isOpera && (domLib_userAgent.indexOf('msie') != -1 || domLib_userAgent.indexOf('trident') != -1);
