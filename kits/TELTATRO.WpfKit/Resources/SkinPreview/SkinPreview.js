// The script of the skin preview pages. The skin editor calls it (TorbeTra.StylesMap, TorbeTra.Default,
// TorbeTra.SkinHelper); the page calls the editor through window.external (StylesWebBrowserScript).
var TorbeTra = TorbeTra || {};

// The editor's scripts use String.prototype.includes, which the preview's engine (IE11 mode) lacks.
if (!String.prototype.includes) {
    String.prototype.includes = function (search, start) {
        return this.indexOf(search, start || 0) >= 0;
    };
}

TorbeTra.StylesMap = {
    ShouldRemoveStylesheets: false,
    styles: {},
    used: {},
    highlight: false,
    highlighted: [],

    // Adds or replaces the rules [[selector, body], ...] of the medium (Default, Desktop, Mobile, Print).
    AddStyle: function (id, rules) {
        var map = this.styles[id] || (this.styles[id] = {});
        for (var i = 0; i < rules.length; i++) {
            map[rules[i][0]] = rules[i][1];
            if (this.ShouldRemoveStylesheets) {
                this.used[id + '|' + rules[i][0]] = true;
            }
        }
        this.write(id);
    },

    // Drops the rules no AddStyle sent since ShouldRemoveStylesheets was set.
    RemoveUnusedStyles: function () {
        for (var id in this.styles) {
            for (var selector in this.styles[id]) {
                if (!this.used[id + '|' + selector]) {
                    delete this.styles[id][selector];
                }
            }
            this.write(id);
        }
        this.used = {};
        this.ShouldRemoveStylesheets = false;
    },

    write: function (id) {
        var element = document.getElementById('skin-' + id);
        if (!element) {
            element = document.createElement('style');
            element.id = 'skin-' + id;
            element.media = id === 'Print' ? 'print' : 'all';
            document.getElementsByTagName('head')[0].appendChild(element);
        }
        var css = '';
        for (var selector in this.styles[id]) {
            css += selector + ' { ' + this.styles[id][selector] + ' }\n';
        }
        element.textContent = css;
    },

    SetHighlight: function (on) {
        this.highlight = on;
        if (!on) {
            this.HighlightSelectedElement(null);
        }
    },

    HighlightSelectedElement: function (selector) {
        for (var i = 0; i < this.highlighted.length; i++) {
            this.highlighted[i].classList.remove('skin-highlight');
        }
        this.highlighted = [];
        if (!selector || !this.highlight) {
            return;
        }
        var elements = document.querySelectorAll(selector);
        for (var j = 0; j < elements.length; j++) {
            elements[j].classList.add('skin-highlight');
            this.highlighted.push(elements[j]);
        }
    },

    // Marks the elements of the page with the style they show: [[selector, style], ...].
    SetDataMCStyleAttributes: function (pairs) {
        for (var i = 0; i < pairs.length; i++) {
            var elements = document.querySelectorAll(pairs[i][0]);
            for (var j = 0; j < elements.length; j++) {
                elements[j].setAttribute('data-mc-style', pairs[i][1]);
            }
        }
    }
};

TorbeTra.Default = {
    // The mobile rules apply while the preview is as narrow as a mobile screen.
    UpdatePreviewLayout: function () {
        var html = document.documentElement;
        if (html.clientWidth <= 760) {
            html.classList.add('skin-preview');
        } else {
            html.classList.remove('skin-preview');
        }
    }
};

TorbeTra.SkinHelper = {
    // Applies the options to the elements that name them: data-skin-option="Option:css-property".
    apply: function (options) {
        var elements = document.querySelectorAll('[data-skin-option]');
        for (var i = 0; i < elements.length; i++) {
            var parts = elements[i].getAttribute('data-skin-option').split(':');
            if (options && options[parts[0]] !== undefined) {
                elements[i].style.setProperty(parts[1], options[parts[0]]);
            }
        }
    },

    ApplySkin: function (skin) {
        this.apply(skin.WebHelpOptions);
    },

    ApplyComponentSkin: function (skin) {
        this.apply(skin.SkinOptions);
    }
};

window.onresize = function () {
    TorbeTra.Default.UpdatePreviewLayout();
};

document.onclick = function (e) {
    var element = (e || window.event).target;
    while (element && element.getAttribute && !element.getAttribute('data-mc-style')) {
        element = element.parentNode;
    }
    if (element && element.getAttribute && window.external) {
        window.external.OnSelectedStyleChanged(element.getAttribute('data-mc-style'));
    }
};

window.onload = function () {
    TorbeTra.Default.UpdatePreviewLayout();
    // The print sheet is there before its first rule, so the editor's medium (SetMedium) reaches it.
    TorbeTra.StylesMap.write('Print');
    if (window.external) {
        window.external.OnInitialized();
    }
};
