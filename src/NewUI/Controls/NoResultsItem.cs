namespace NewUI.Controls
{
    /// <summary>
    /// Элемент коллекции для отображения в списке автодополняемого комбо-бокса 
    /// </summary>
    public class NoResultsItem
    {
        /// <summary>
        /// Отображаемое (основное) значение
        /// </summary>
        public string Value { get; set; }
        
        /// <summary>
        /// Дополнительное значение
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Получить только дополнительное значение в выбранном автодополняемом комбо-боксе, 
        /// </summary>
        /// <returns>Текстовое представление элемента</returns>
        public override string ToString()
        {
            // The filtering combo box matches items by ToString, so this item is found by
            // DisplayName, not by Value.
            return DisplayName;
        }
    }
}
