/*
 * Holds the level's currency balances and applies add, spend and set requests that arrive as
 * messages, announcing each new balance with a currency-updated notification. Balances come from
 * the level data on level loading. Before that, currencies is null and any lookup would throw, so
 * loading must come first. Deleting a cable or transformer outside the editor refunds one unit of
 * a sized currency. Other code can read balances through a query message or GetNumCurrency.
 */
using SollaVik;
using Zalvivo.Data;

namespace Zalvivo.Managers
{
    public class CurrencyManager
    {
        private Currency[] currencies;
        /// <summary>
        /// Reused for every notification, so its fields hold only the latest change.
        /// </summary>
        private NCurrencyUpdated mCurrencyUpdated;
        private CSetEntityBuildSize mSetEntBuildSize;

        public CurrencyManager()
        {
            mCurrencyUpdated = new NCurrencyUpdated();
            mSetEntBuildSize = new CSetEntityBuildSize();

            Messenger.AddListener<NLevelLoading>(OnLevelLoading);
            Messenger.AddListener<QCurrencyAvailable>(OnCurrencyAvailable);
            Messenger.AddListener<CUpdateCurrency>(OnUpdateCurrency);
            Messenger.AddListener<NDeletedEntity>(OnDeletedEntity);
        }

        /// <summary>
        /// Refunds one unit of DEFAULT currency sized to match the deleted cable or transformer; an
        /// entity without a size maps to the TRANSFORMER size.
        /// </summary>
        private void OnDeletedEntity(NDeletedEntity msg)
        {
            if (UIPanelEditor.inEditor)
                return;

            EntityType baseType = EntityTypeHelper.GetBaseType(msg.entity.Data.Type);

            switch (baseType)
            {
                case EntityType.CABLE:
                case EntityType.TRANSFORMER:
                    EntityType sizeType = EntityTypeHelper.GetSizeType(msg.entity.Data.Type);
                    if (sizeType == EntityType.SIZE_DEFAULT)
                        sizeType = EntityType.TRANSFORMER;

                    this.Add(CurrencyType.DEFAULT.SetSameSizeAs(sizeType), 1);                    
                    break;
            }
        }

        private void OnLevelLoading(NLevelLoading msg)
        {
            // The array from the level data is used directly, not copied, so balance changes are
            // written into it.
            currencies = msg.level.levelData.currencies;
            for (int i = 0; i < currencies.Length; i++)            
                this.Message(currencies[i]);            

            ToggleButtons();
        }

        /// <summary>
        /// The three checks are independent, so a mode that matches none of them changes nothing.
        /// </summary>
        private void OnUpdateCurrency(CUpdateCurrency msg)
        {
            if (msg.mode == GenericStatus.SPEND)
                this.Spend(msg.type, msg.amount);

            if (msg.mode == GenericStatus.ADD)
                this.Add(msg.type, msg.amount);

            if (msg.mode == GenericStatus.SET)
                this.Set(msg.type, msg.amount);
        }

        /// <summary>
        /// Adds this balance to msg.amount rather than replacing it; an unknown currency type
        /// leaves the query unchanged.
        /// </summary>
        private void OnCurrencyAvailable(QCurrencyAvailable msg)
        {
            Currency currency;
            if (!Get(msg.type, out currency))
                return;

            msg.amount += currency.amount;
        }

        private void Add(CurrencyType type, int amount)
        {
            Currency currency;
            if (!Get(type, out currency))
                return;

            currency.amount += amount;
            this.Message(currency);
        }

        /// <summary>
        /// A spend larger than the balance is ignored and sends no notification; for example, a
        /// balance of 5 and an amount of 7 leaves the balance at 5.
        /// </summary>
        private void Spend(CurrencyType type, int amount)
        {
            Currency currency;
            if (!Get(type, out currency))
                return;

            if (!CanAfford(currency, amount))
                return;

            currency.amount -= amount;
            this.Message(currency);
        }

        private void Set(CurrencyType type, int amount)
        {
            Currency currency;
            if (!Get(type, out currency))
                return;

            currency.amount = amount;
            this.Message(currency);
        }

        private bool CanAfford(Currency currency, int amount)
        {
            return !(currency == null || currency.amount < amount);
        }

        private void Message(Currency currency)
        {
            mCurrencyUpdated.type = currency.type;
            mCurrencyUpdated.amount = currency.amount;            
            Messenger.Dispatch(mCurrencyUpdated);
        }

        /// <summary>
        /// Linear search that returns the first currency of the given type, or false and null when
        /// none matches.
        /// </summary>
        private bool Get(CurrencyType type, out Currency currency)
        {
            for (int i = 0; i < currencies.Length; i++)
            {
                Currency cur = currencies[i];
                if (cur.type == type)
                {
                    currency = cur;
                    return true;
                }
            }

            currency = null;
            return false;
        }

        /// <summary>
        /// Dispatches a build-size change only for the first currency in array order that is not
        /// WORKER and has a positive balance; if none qualifies, nothing is sent.
        /// </summary>
        private void ToggleButtons()
        {
            Currency cur;
            for (int i = 0; i < currencies.Length; i++)
            {
                cur = currencies[i];
                if (cur.type == CurrencyType.WORKER) continue;

                if(cur.amount > 0)
                {
                    mSetEntBuildSize.size = cur.type.GetEntitySize();
                    Messenger.Dispatch(mSetEntBuildSize);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns 0 for a currency type the level does not define.
        /// </summary>
        public int GetNumCurrency(CurrencyType type)
        {
            Currency cur;
            if (Get(type, out cur))
                return cur.amount;
            return 0;
        }
    }
}
