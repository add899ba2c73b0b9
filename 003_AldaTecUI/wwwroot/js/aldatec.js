// Tema seçimi tarayıcıda saklanır (TemaServisi çağırır).
window.aldatec = window.aldatec || {};
window.aldatec.temaOku = function (anahtar) {
    try { return localStorage.getItem(anahtar); } catch (e) { return null; }
};
window.aldatec.temaYaz = function (anahtar, deger) {
    try { localStorage.setItem(anahtar, deger); } catch (e) { }
};
