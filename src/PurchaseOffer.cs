/*
 * Holds the fields of one purchase offer. The shorter constructors chain to the full one and fill
 * in zero coin reward and an empty Id and payment text where arguments are left out.
 */
using UnityEngine;

public class PurchaseOffer{
  public string Title;
  public string Sku;
  public string Label;
  /// <summary>
  /// No constructor sets Price or Index, so they keep these defaults unless assigned afterwards.
  /// </summary>
  public string Price = string.Empty;
  public int Index;
  public int CoinReward;
  public string Id;
  public string WhatUserPays;
  public PurchaseType PurchaseType;

  public PurchaseOffer(PurchaseType _type,string _title,string _sku,string _label) : this(_type,_title,_sku,_label,0){
    
  }
  public PurchaseOffer(PurchaseType _type, string _title, string _sku, string _label, int _coinreward) : this(_type, _title, _sku, _label, _coinreward, string.Empty, string.Empty){
    
  }
  /// <summary>
  /// This overload sets Id to empty but keeps the given payment text.
  /// </summary>
  public PurchaseOffer(PurchaseType _type, string _title, string _sku, string _label, int _coinreward, string _whatUserPays) : this(_type, _title, _sku, _label, _coinreward, string.Empty, _whatUserPays){
    
  }
  
  public  PurchaseOffer(PurchaseType _type,string _title, string _sku, string _label, int _coinreward, string _id, string _whatUserPays){
    DebugManager.Print("PurchaseOffer::PurchaseOffer()",_type,_title,_sku,_label,_coinreward,_id,_whatUserPays);
    PurchaseType = _type;
    Title = _title;
    Sku = _sku;
    Label = _label;
    CoinReward = _coinreward;
    Id = _id;
    WhatUserPays = _whatUserPays;
  }

 
  public override string ToString() {
    // WhatUserPays and Index are left out of this text.
    return "PURCHASE_OFFER(" + PurchaseType + ", " + Title + ", " + Sku + ", " + Label + ", " + Price + ", " + CoinReward + ", " + Id + ")";
  }
}
