// The cookie functions that CookieHandler imports as a module.
export function createCookie(name, value, days) {
    const expires = new Date(Date.now() + days * 24 * 60 * 60 * 1000).toUTCString();
    document.cookie = `${name}=${encodeURIComponent(value ?? "")}; expires=${expires}; path=/; SameSite=Lax`;
}

export function getCookie(name) {
    const cookie = document.cookie.split("; ").find(c => c.startsWith(name + "="));
    return cookie ? decodeURIComponent(cookie.substring(name.length + 1)) : null;
}

export function deleteCookie(name) {
    document.cookie = `${name}=; expires=Thu, 01 Jan 1970 00:00:00 GMT; path=/`;
}
