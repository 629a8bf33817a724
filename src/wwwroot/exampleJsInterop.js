// Loaded on demand by ExampleJsInterop as an ES module.

export function showPrompt(message) {
    return prompt(message, 'Type anything here');
}
