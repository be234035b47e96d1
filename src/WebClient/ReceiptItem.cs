/*
 * Holds one receipt line as strings, exactly as they are written into the request XML and checked
 * by MessageCreator.checkValues. Numbers stay text until that check parses them.
 */
using System;

namespace PrireTia.WebClient
{
    public class ReceiptItem
    {
		public String itemType;
		public String printItemType;
		public String name;
		public String referenceReceiptId;
		public String voucherNumber;
		public String price;
		public String quantity;
		public String vatRate;		
		public PrintParams PrintParams = new PrintParams();

		public ReceiptItem()
        {
        }

        /// <summary>
        /// Leaves voucherNumber and printItemType null, so a voucher item needs voucherNumber set
        /// afterwards.
        /// </summary>
        public ReceiptItem(String itemType, String name, String price, String quantity, String vatRate, String referenceReceiptId)
        {
            this.itemType = itemType;
            this.name = name;
            this.price = price;
            this.quantity = quantity;
            this.vatRate = vatRate;
            this.referenceReceiptId = referenceReceiptId;
        }

		/// <summary>
		/// Resolves the fixed request attribute names first, then looks in PrintParams, and returns
		/// null for anything else. ItemType is not one of the fixed names here.
		/// </summary>
		public String GetParam(String param)
		{
			switch(param)
			{
				case "Name": return name; 
				case "Price": return price; 
				case "VatRate": return vatRate; 
				case "Quantity": return quantity; 
				case "ReferenceReceiptId": return referenceReceiptId; 
				case "VoucherNumber": return voucherNumber;
				default:
					if (this.PrintParams.ContainsKey(param))
						return this.PrintParams[param];
					break;
			}
			return null;
		}

		/// <summary>
		/// Null fields become empty text between the semicolons, because string concatenation
		/// treats null as empty.
		/// </summary>
		public String toReportString()
		{
			return name + ";" + quantity + ";" + vatRate + ";" + price;

		}

		public String getItemType()
		{
			return itemType;
		}

		public String getName()
		{
			return name;
		}

		public String getReferenceReceiptId()
		{
			return referenceReceiptId;
		}

		public String getVoucherNumber()
		{
			return voucherNumber;
		}

		public String getPrice()
		{
			return price;
		}

		public String getQuantity()
		{
			return quantity;
		}

		public String getVatRate()
		{
			return vatRate;
		}
	}

}
