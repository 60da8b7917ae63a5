/*
 * Reads product information for two products when constructed, each into its own Product holder.
 * For each one, SetProductInfo fetches the product type and maps it to this library's ProductType.
 * Only for the product that IsMagicDesktop matches does it also read trial status and, for a
 * trial, whether the product may run. Any exception from these lookups is stored on the Product
 * instead of escaping the constructor.
 */
using TELDANEX.Raku2.ProductInfo;
using System;

namespace Common.Library
{
    public class RegistryEntity
    {
        public Product MagicDestkop { get; set; }
        public Product Rk2Smart { get; set; }


        public RegistryEntity()
        {
            MagicDestkop = new RegistryEntity.Product();
            Rk2Smart = new RegistryEntity.Product();

            // マジックデスクトップ
            SetProductInfo(MagicDestkop, Rk2ProductType.ProductName.MagicDesktop);
            // スキャン保存スマート
            SetProductInfo(Rk2Smart, Rk2ProductType.ProductName.Rk2Assist);
        }

        private void SetProductInfo(Product product, Rk2ProductType.ProductName rk2ProductName)
        {
            try
            {
                Rk2ProductType.ProductType rk2ProductInfo = Rk2ProductType.GetProductType(rk2ProductName);
                // If GetProductType throws, ProductType keeps its default of Global.
                product.ProductType = convertProductType(rk2ProductInfo);

                // マジックの時だけ実行する。
                if (IsMagicDesktop(rk2ProductName))
                {
                    // 試用版か判定する。
                    product.IsTrial = Rk2ProductType.IsTrialVersion(rk2ProductName);
                    // IsValid is checked only for trial versions, so a full version keeps the
                    // IsValid value of false set by the constructor.
                    if (product.IsTrial)
                    {
                        // 起動出来る判定する
                        product.IsValid = Rk2ProductType.IsExecute(rk2ProductName, false);
                    }
                }
            }
            catch (Exception e)
            {
                // 例外が発生した時は例外を格納
                product.Exception = e;
            }
        }

        private static bool IsMagicDesktop(Rk2ProductType.ProductName productName)
        {
            // プロダクト名判定
            return productName == Rk2ProductType.ProductName.MagicDesktop;
        }

        private ProductType convertProductType(Rk2ProductType.ProductType rk2productType)
        {
            // Global is the result for any value not listed in the switch.
            ProductType productType = ProductType.Global;
            switch (rk2productType)
            {
                case Rk2ProductType.ProductType.Domestic:
                    productType = ProductType.Domestic;
                    break;
                case Rk2ProductType.ProductType.FCPA:
                    productType = ProductType.FCPA;
                    break;
                case Rk2ProductType.ProductType.Global:
                    productType = ProductType.Global;
                    break;
            }
            return productType;
        }

        public class Product
        {
            public ProductType ProductType { get; set; }
            public bool IsTrial { get; set; }
            public bool IsValid { get; set; }
            /// <summary>
            /// Holds the exception caught while reading this product. Null means every lookup that
            /// was reached succeeded.
            /// </summary>
            public Exception Exception { get; set; }

            /// <summary>
            /// These defaults stand for Global, not trial, not valid and no error. SetProductInfo
            /// overwrites only the fields it reaches.
            /// </summary>
            public Product() {
                ProductType = Common.Library.ProductType.Global;
                IsTrial = false;
                IsValid = false;
                Exception = null;
            }
        }

    }
}
