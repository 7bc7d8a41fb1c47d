/*
 * Keeps the child MulticurrencyWidget named Currency showing the player's soft and hard currency,
 * subscribing to the player's currency-change callback from Start until OnDestroy. RemoveCurrency
 * destroys the widget and unsubscribes early, after which UpdateCurrency does nothing.
 */
using UnityEngine;

[RequireComponent(typeof(PopupWindow))]
public class PopupCurrencyHandler : MonoBehaviour
{
	private MulticurrencyWidget _currency;
	
	private void Awake()
	{
		_currency = Utils.FindComponent<MulticurrencyWidget>(transform, "Currency");
    }
	
	private void Start()
	{
		Singleton.Player.AddCurrencyChangedDelegate(UpdateCurrency);
    }
	
	private void OnDestroy()
	{
		Singleton.Player.RemoveCurrencyChangedDelegate(UpdateCurrency);
	}
	
	public void UpdateCurrency()
	{
	    if(_currency != null)
	    {
	        _currency.SetValues(Singleton.Player.SoftCurrency, Singleton.Player.HardCurrency);
	    }
    }
	
	public void RemoveCurrency()
	{
	    if(_currency != null)
	    {
	        GameObject.Destroy(_currency.gameObject);
	        _currency = null;
			Singleton.Player.RemoveCurrencyChangedDelegate(UpdateCurrency);
	    }
    }
}
